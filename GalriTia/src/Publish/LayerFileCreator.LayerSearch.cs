using ESRI.ArcGIS.Carto;

namespace GalriTia.Publish
{
    public partial class LayerFileCreator
    {
        #region Private Methods

        /// <summary>
        /// Matches layers by name the same way as AnalyzeLayers, which lists them.
        /// </summary>
        private static ILayer FindMatchingLayer(string name, ILayer layer)
        {
            return AnalyzeLayers.FindMatchingLayer(name, layer);
        }

        #endregion Private Methods
    }
}
