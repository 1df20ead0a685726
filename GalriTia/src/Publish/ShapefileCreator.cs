/*
 * Converts feature input into a shapefile in an output folder with the FeatureClassToShapefile
 * conversion tool, run asynchronously through a Geoprocess. The completion is forwarded via
 * CreateShapefileExecuted after the per-call handler detaches itself. Launch exceptions are logged
 * and rethrown.
 */
using ESRI.ArcGIS.ConversionTools;
using Utilities;
using ESRI.ArcGIS.DataManagementTools;
using System;
using CommonServiceLocator;

namespace GalriTia.Publish
{
    public class ShapefileCreator
    {
        private readonly Geoprocess _geoprocess;
        /// <summary>
        /// Kept in a field for the duration of the run; each call replaces it.
        /// </summary>
        private FeatureClassToShapefile _featureClassToShapefile;
        private readonly ILogger _logger;

        public ShapefileCreator()
        {
            _geoprocess = new Geoprocess();
            _logger = ServiceLocator.Current.GetInstance<ILogger>();
        }

        public event EventHandler<GeoprocessExecutedEventArgs> CreateShapefileExecuted;

        public void CreateShapefileAsync(string features, string outputFolder)
        {

            try
            {
                _featureClassToShapefile = new FeatureClassToShapefile(features, outputFolder);

                _geoprocess.GeoprocessExecuted += OnCreateShapefileExecuted;

                _geoprocess.ExecuteAsync(_featureClassToShapefile);
            }
            catch (Exception ex)
            {
                _logger.Error("Error creating shape file", ex);
                throw;
            }
        }

        private void OnCreateShapefileExecuted(object sender, GeoprocessExecutedEventArgs e)
        {
            _geoprocess.GeoprocessExecuted -= OnCreateShapefileExecuted;

            // The original event args are passed on unchanged, with this object as the sender.
            if (CreateShapefileExecuted != null)
            {
                CreateShapefileExecuted(this, e);
            }
        }
    }
}
