/*
 * Supplies new ArcObjects RgbColorClass instances through the IArcObjectFactory interface.
 */
using ESRI.ArcGIS.Display;

namespace AnalyzeLayer
{
    public class ArcObjectFactory : IArcObjectFactory
    {
        public IRgbColor CreateRgbColor()
        {
            return new RgbColorClass();
        }
    }
}
