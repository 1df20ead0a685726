/*
 * Runs the SaveToLayerFile geoprocessing tool asynchronously and re-raises its completion as
 * SaveToLayerFileExecuted. The completion handler is attached on each call and detaches itself on
 * the first completion, so each run forwards once.
 */
using ESRI.ArcGIS.DataManagementTools;
using System;

namespace GalriTia.Publish
{
    public class LayerFileSaver
    {
        private readonly Geoprocess _geoprocess;

        private SaveToLayerFile _saveToLayerFile;

        public LayerFileSaver()
        {
            _geoprocess = new Geoprocess();
        }

        public event EventHandler<GeoprocessExecutedEventArgs> SaveToLayerFileExecuted;

        public void SaveToLayerFileAsync(string inputLayer, string outputLayer)
        {
             _saveToLayerFile = new SaveToLayerFile(inputLayer, outputLayer);

            _geoprocess.GeoprocessExecuted += OnSaveToLayerFileExecuted;

            _geoprocess.ExecuteAsync(_saveToLayerFile);
        }

        private void OnSaveToLayerFileExecuted(object sender, GeoprocessExecutedEventArgs e)
        {
            _geoprocess.GeoprocessExecuted -= OnSaveToLayerFileExecuted;

            // With no subscribers the completion args are simply dropped.
            if (SaveToLayerFileExecuted != null)
            {
                SaveToLayerFileExecuted(this, e);
            }
        }
    }
}
