/*
 * Reads the layers of the map held by the add-in's extension and reports on them. Each public
 * query first runs GetProcesses, GetApplication and GetMap in that order, short-circuiting on the
 * first false. Those calls check that an ArcMap process is running, that the add-in hook is an
 * ArcMap application, and that the extension holds a map; the last two store the document and map
 * in fields the queries then read. GetLayerList walks the top-level layers, GetLayer searches into
 * composite layers by name through FindMatchingLayer, and GetGeoTransformations builds on
 * GetLayer. Failures in the process and application checks are logged and rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESRI.ArcGIS.Carto;
using Utilities;
using ESRI.ArcGIS.ArcMapUI;
using System.Diagnostics;
using ESRI.ArcGIS.Geoprocessing;
//CommonServiceLocator is need for the ILogger support
using CommonServiceLocator;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geometry;

namespace GalriTia
{
    //implements IAnalyzeLayers from AnalyzeLayers
    public partial class AnalyzeLayers : IAnalyzeLayers
    {
        private ESRI.ArcGIS.ArcMapUI.IMxDocument mxDocument;
        private Utilities.ILogger logger;
        /// <summary>
        /// Refreshed by GetMap at the start of every query, so it reflects the extension's current
        /// map rather than one seen earlier.
        /// </summary>
        ESRI.ArcGIS.Carto.IMap myMap;


        public AnalyzeLayers()
        {
            // Resolves the logger from the global service locator, so a locator must be configured
            // before this class is constructed.
            logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<Utilities.ILogger>();
        }

        /// <summary>
        /// Create and structure an List of Jallenex ArcGIS Features
        /// </summary>
        public List<LayerObject> GetLayerList()
        {
            List<LayerObject> lstLayerList = new List<LayerObject>();
            lstLayerList.Clear();

            //check to see if ArcMap is running and get a reference to it
            if (GetProcesses() && GetApplication() && GetMap())
            {
                // GetMap already returned false on a null map, so this guard in practice catches a
                // map with no layers and returns the empty list.
                if (myMap == null || myMap.LayerCount <= 0)
                    return lstLayerList;

                //Loop through map layers and add support layers to lstLayers
                for (int layerIndex = 0; layerIndex < myMap.LayerCount; layerIndex++)
                {
                    // Only top-level layers are passed on, one call per layer in map order.
                    ILayer currentLayer = myMap.get_Layer(layerIndex);
                    TestAndAddToList(currentLayer, lstLayerList);
                }
            }

            // Empty when ArcMap is not running, the hook is not an ArcMap application, or the
            // extension has no map.
            return lstLayerList;
        }

        /// <summary>
        /// Searches each top-level layer in map order and returns the first feature layer whose
        /// name matches, descending into composite layers; with duplicate names the earliest wins.
        /// Returns null when nothing matches or a startup check fails.
        /// </summary>
        public ILayer GetLayer(string name)
        {
            if (GetProcesses() && GetApplication() && GetMap())
            {
                for (int layerIndex = 0; layerIndex < myMap.LayerCount; layerIndex++)
                {
                    ILayer currentLayer = myMap.get_Layer(layerIndex);
                    ILayer matchingLayer = FindMatchingLayer(name, currentLayer);
                    if (matchingLayer != null)
                        return matchingLayer;
                }
            }

            return null;
        }

        public ICollection<string> GetGeoTransformations(string layerName)
        {
            // The name must identify a feature layer that GetLayer can find, because the result is
            // cast to IFeatureLayer and its FeatureClass is read at once.
            var featureClass = (GetLayer(layerName) as ESRI.ArcGIS.Carto.IFeatureLayer).FeatureClass;
            var spRefFac = new SpatialReferenceEnvironment();
            // The layer's feature class is paired with a WGS 1984 geographic coordinate system for
            // every call, whatever the layer's own reference.
            var geographicCoordinateSystem = spRefFac.CreateGeographicCoordinateSystem((int)ESRI.ArcGIS.Geometry.esriSRGeographicCSType.esriSRGeoCS_WGS1984);
            return GeoTransformationRetriever.GetTransformations(featureClass, geographicCoordinateSystem);
        }

        private static bool IsSDCLayer(ILayer layer)
        {
            bool ret = false;
            if (layer is IFeatureLayer)
            {
                // Only feature layers can qualify, and only when their data source type text
                // contains this substring; the match is case-sensitive.
                if (((IFeatureLayer)layer).DataSourceType.Contains("SDC Feature"))
                    ret = true;

            }
            return ret;
        }

        /// <summary>
        /// Validates the layer name and type against the requirements. Helper for proper recursion.
        /// </summary>
        /// <param name="name">Layer name to find</param>
        /// <param name="layer">Layer to validate against the search criteria</param>
        /// <returns>Return the current layer or null for no match</returns>
        internal static ILayer FindMatchingLayer(string name, ILayer layer)
        {
            // Feature layers are tested first, so a layer that is both a feature layer and
            // composite is matched by its own name and never searched inside.
            if (layer is ESRI.ArcGIS.Carto.IFeatureLayer)
            {
                // Ordinal, case-sensitive comparison: "Roads" does not match "roads".
                if (layer.Name == name)
                    return layer;
            }
            else if (layer is ESRI.ArcGIS.Carto.ICompositeLayer)
            {
                var comp = layer as ESRI.ArcGIS.Carto.ICompositeLayer;
                // Depth-first: each sublayer is searched completely before the next one, so the
                // first match in drawing order is returned.
                for (int subLayerIndex = 0; subLayerIndex < comp.Count; subLayerIndex++)
                {
                    ILayer subLayer = comp.get_Layer(subLayerIndex);
                    ILayer matchedLayer = FindMatchingLayer(name, subLayer);
                    if (matchedLayer != null)
                        return matchedLayer;
                }
            }

            // Layers that are neither feature nor composite layers never match.
            return null;
        }

        private bool GetProcesses()
        {
            //return true if an ArcMap process is running
            bool blnReturn = false;

            try
            {
                //check each program in the list of currently running processes
                foreach (Process process in System.Diagnostics.Process.GetProcesses())
                {
                    // ProcessName carries no .exe extension; the comparison is exact and
                    // case-sensitive, and the loop stops at the first match.
                    if (process.ProcessName == "ArcMap")
                    {
                        //set function to true and exit the loop
                        blnReturn = true;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error determining the current system processes in function getProcesses()", ex);
                // Rethrowing after logging makes a failed process scan abort the calling query
                // instead of reporting false.
                throw;
            }
            return blnReturn;
        }

        private bool GetApplication()
        {
            bool blnReturn = false;

            try
            {
                // The cached hook from ArcMap.Application is tested as IMxApplication; only then
                // is the document cast and stored.
                if ((ArcMap.Application as IMxApplication) != null)
                {
                    mxDocument = (ESRI.ArcGIS.ArcMapUI.IMxDocument)ArcMap.Application.Document;
                    blnReturn = true;
                }
            }
            catch (Exception ex)
            {
                logger.Error("Error getting a reference to the ArcMap instance in function getApplication", ex);
                throw;
            }

            return blnReturn;
        }

        //get a reference to the map held by the extension
        private bool GetMap()
        {
            // Reports success only when the extension holds a map.
            IRalteniaExtension ralteniaExtension = RalteniaExtension.GetExtension();
            // Overwrites myMap on every call, so each query reads the map the extension holds at
            // that moment.
            myMap = ralteniaExtension.GetMap();
            return myMap != null;
        }

        /// <summary>
        /// More specific comparison of the layer passed to find the correct type. New types of layers could have been added by ESRI.
        /// </summary>
        private string GetLayerType(ILayer currentLayer)
        {
            // Each listed interface the layer implements adds one label in this fixed order. Every
            // check after the first prefixes a space, so a layer that is not an IACFeatureLayer
            // yields a leading space. For example, a layer matching only IFeatureLayer among these
            // checks gives " IFeatureLayer ILayer", and a null layer gives an empty string.
            string layerType = string.Empty;

            if (currentLayer is IACFeatureLayer) layerType = "IACFeatureLayer";
            if (currentLayer is IACLayer) layerType += " IACLayer";
            if (currentLayer is IACImageLayer) layerType += " IACImageLayer";
            if (currentLayer is IACAcetateLayer) layerType += " IACAcetateLayer";
            if (currentLayer is IAnnotationLayer) layerType += " IAnnotationLayer";
            if (currentLayer is IAnnotationSublayer) layerType += " IAnnotationSublayer";
            if (currentLayer is ICadLayer) layerType += " ICadLayer";
            // A cadastral fabric layer is labelled ICadastralFabricLayer only, never also
            // ICompositeLayer.
            if (currentLayer is ICadastralFabricLayer)
            {
                layerType += " ICadastralFabricLayer";
            }
            else if (currentLayer is ICompositeLayer) layerType += " ICompositeLayer";
            if (currentLayer is ICompositeGraphicsLayer) layerType += " ICompositeGraphicsLayer";
            if (currentLayer is ICoverageAnnotationLayer) layerType += " ICoverageAnnotationLayer";
            if (currentLayer is IDataLayer) layerType += " IDataLayer";
            if (currentLayer is IDataLayer2) layerType += " IDataLayer2";
            if (currentLayer is IDimensionLayer) layerType += " IDimensionLayer";
            if (currentLayer is IFDOGraphicsLayer) layerType += " IFDOGraphicsLayer";
            if (currentLayer is IGdbRasterCatalogLayer) layerType += " IGdbRasterCatalogLayer";
            if (currentLayer is IGeoFeatureLayer) layerType += " IGeoFeatureLayer";
            if (currentLayer is IFeatureLayer) layerType += " IFeatureLayer";
            if (currentLayer is IGraphicsLayer) layerType += " IGraphicsLayer";
            if (currentLayer is IIMSSubLayer) layerType += " IIMSSubLayer";
            if (currentLayer is IIMSMapLayer) layerType += " IIMSMapLayer";
            if (currentLayer is IMapServerLayer) layerType += " IMapServerLayer";
            if (currentLayer is IMapServerSublayer) layerType += " IMapServerSublayer";
            if (currentLayer is INetworkLayer) layerType += " INetworkLayer";
            if (currentLayer is IRasterLayer) layerType += " IRasterLayer";
            if (currentLayer is IRasterCatalogLayer) layerType += " IRasterCatalogLayer";
            if (currentLayer is ITemporaryLayer) layerType += " ITemporaryLayer";
            if (currentLayer is ITerrainLayer) layerType += " ITerrainLayer";
            if (currentLayer is ITinLayer) layerType += " ITinLayer";
            if (currentLayer is ITopologyLayer) layerType += " ITopologyLayer";
            if (currentLayer is IWMSLayer) layerType += " IWMSLayer";
            if (currentLayer is IWMSGroupLayer) layerType += " IWMSGroupLayer";
            if (currentLayer is IWMSMapLayer) layerType += " IWMSMapLayer";
            if (currentLayer is IDynamicLayer) layerType += " IDynamicLayer";
            if (currentLayer is IGroupLayer) layerType += " IGroupLayer";
            if (currentLayer != null) layerType += " ILayer";

            return layerType;
        }

        #region Nested types
        /// <summary>
        /// Structure to define the ArcGIS/ArcMap layers that are supported
        /// </summary>
        public struct LayerObject
        {
            /// <summary>
            /// Being a struct, an item read from the list is a copy; changing a field only takes
            /// effect once the item is written back.
            /// </summary>
            public string LayerName;


            //Is the layer visible?
            public bool IsVisible;



            //Is the layer name and type supported?
            public bool IsSupported;
        }
        #endregion
    }

}
