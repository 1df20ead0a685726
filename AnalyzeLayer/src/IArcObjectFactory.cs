using ESRI.ArcGIS.Display;

namespace AnalyzeLayer
{
    /// <summary>
    /// Creates the ArcObjects that AnalyzeMap needs, so the colour source can be swapped.
    /// </summary>
    public interface IArcObjectFactory
    {
        /// <summary>
        /// Returns a new RGB colour; setting its RGB value gives its red, green and blue channels.
        /// </summary>
        IRgbColor CreateRgbColor();
    }
}
