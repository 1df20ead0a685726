/*
 * Configures a PackageLayer tool from the caller's string options and runs it, reporting the
 * outcome through PackageLayerExecuted. It calls Execute rather than ExecuteAsync, and attaches a
 * completion handler that removes itself when the tool's completion event fires.
 */
using ESRI.ArcGIS.DataManagementTools;
using System;

namespace GalriTia.Publish
{
    public class LayerPackager
    {
        private readonly Geoprocess _geoprocess;

        private PackageLayer _packageLayer;

        public LayerPackager()
        {
            _geoprocess = new Geoprocess();
        }

        public event EventHandler<GeoprocessExecutedEventArgs> PackageLayerExecuted;

        public void PackageLayerAsync(string layer, string outputFile, string convertData, string convertArcsdeData, string extent, string applyExtentToArcsde, string schemaOnly, string version)
        {
             _packageLayer = new PackageLayer(layer, outputFile);

             // All options are passed through to the tool as strings, unchanged; this class does
             // no validation of them.
             _packageLayer.convert_data = convertData;

             _packageLayer.convert_arcsde_data = convertArcsdeData;

             _packageLayer.extent = extent;

             _packageLayer.apply_extent_to_arcsde = applyExtentToArcsde;

             _packageLayer.schema_only = schemaOnly;

             _packageLayer.version = version;

            // Attached before Execute, so a completion raised during that call still reaches the
            // handler, which then detaches itself.
            _geoprocess.GeoprocessExecuted += OnPackageLayerExecuted;

            // packagelayer_management doesn't support ExecuteAsync()
            _geoprocess.Execute(_packageLayer);
        }

        private void OnPackageLayerExecuted(object sender, GeoprocessExecutedEventArgs e)
        {
            _geoprocess.GeoprocessExecuted -= OnPackageLayerExecuted;

            if (PackageLayerExecuted != null)
            {
                PackageLayerExecuted(this, e);
            }
        }
    }
}
