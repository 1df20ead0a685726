/*
 * Turns the layer list from an AnalyzeLayers instance into observable EsriLayer objects and hands
 * them to a callback. Every EsriLayer shares the service's single AnalyzeLayers, so each can later
 * look up its own geotransformations.
 */
using System;
using System.Collections.Generic;

namespace GalriTia.Model
{
    public class AnalyzeMapService : IAnalyzeMapService
    {
        private AnalyzeLayers _analyzeLayers;

        public AnalyzeMapService()
        {
            _analyzeLayers = new AnalyzeLayers();
        }

        public void GetMapLayers(Action<ICollection<EsriLayer>> callback)
        {
            var layers = new List<EsriLayer>();

            var layerInfo = _analyzeLayers.GetLayerList();

            for (var i = 0; i < layerInfo.Count; i++)
            {
                var layerObject = layerInfo[i];
                var esriLayer = new EsriLayer(_analyzeLayers)
                {
                    LayerName = layerObject.LayerName,
                    IsVisible = layerObject.IsVisible,
                    IsSupported = layerObject.IsSupported
                };
                layers.Add(esriLayer);
            }

            // The callback runs synchronously, before GetMapLayers returns.
            callback(layers);
        }
    }
}
