using System.Collections.Generic;
using ESRI.ArcGIS.Carto;

namespace GalriTia
{
    public partial class AnalyzeLayers
    {
        /// <summary>
        /// Lists a feature layer, or walks a group into its sublayers, in map order. Feature layers
        /// are tested before composites, as FindMatchingLayer does, so every listed layer is one
        /// that GetLayer finds by its name. Each entry keeps the layer's own visibility; SDC layers
        /// are listed as not supported. Any other layer is left out and logged with its type.
        /// </summary>
        /// <param name="layer">Layer to test</param>
        /// <param name="layerList">List that supported layers are added to</param>
        internal void TestAndAddToList(ILayer layer, List<LayerObject> layerList)
        {
            if (layer is IFeatureLayer)
            {
                layerList.Add(new LayerObject
                {
                    LayerName = layer.Name,
                    IsVisible = layer.Visible,
                    IsSupported = !IsSDCLayer(layer)
                });
            }
            else if (layer is ICompositeLayer)
            {
                var comp = (ICompositeLayer)layer;
                for (int subLayerIndex = 0; subLayerIndex < comp.Count; subLayerIndex++)
                {
                    TestAndAddToList(comp.get_Layer(subLayerIndex), layerList);
                }
            }
            else
            {
                logger.Debug(string.Format("Layer {0} is not listed; it is{1}", layer.Name, GetLayerType(layer)));
            }
        }
    }
}
