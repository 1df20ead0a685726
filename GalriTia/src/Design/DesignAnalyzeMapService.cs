/*
 * Gives IAnalyzeMapService callers a fixed pair of layers so views can show data without a map.
 * The callback runs at once, on the caller's thread, and both layers are marked supported and
 * share one DesignAnalyzeLayers instance.
 */
using System;
using System.Collections.Generic;
using GalriTia.Model;

namespace GalriTia.Design
{
    /// <summary>
    /// Design-time map: two feature layers, one of them hidden, each offering one
    /// geo-transformation.
    /// </summary>
    public class DesignAnalyzeMapService : IAnalyzeMapService
    {
        public void GetMapLayers(Action<ICollection<EsriLayer>> callback)
        {
            var analyzeLayers = new DesignAnalyzeLayers();
            var layers = new List<EsriLayer>
            {
                new EsriLayer(analyzeLayers) { LayerName = "Parcels", IsVisible = true, IsSupported = true },
                new EsriLayer(analyzeLayers) { LayerName = "Roads", IsVisible = false, IsSupported = true }
            };
            callback(layers);
        }

        #region Nested types
        private class DesignAnalyzeLayers : IAnalyzeLayers
        {
            public ICollection<string> GetGeoTransformations(string layerName)
            {
                // Every layer name, known or not, gets the same single transformation.
                return new List<string> { "NAD_1983_To_WGS_1984_1" };
            }
        }
        #endregion
    }
}
