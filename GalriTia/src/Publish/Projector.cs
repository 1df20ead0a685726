/*
 * Reprojects a dataset into a given coordinate system with the Project tool, running it
 * asynchronously and reporting completion through ProjectExecuted. Each launch step is logged at
 * trace level, so a log shows how far a failed launch got. The completion handler is attached per
 * call and removed either on the first completion or by the catch block when the launch throws.
 */
using Utilities;
using ESRI.ArcGIS.DataManagementTools;
using System;
using CommonServiceLocator;

namespace GalriTia.Publish
{
    public class Projector
    {
        private readonly Geoprocess _geoprocess;
        private Project _project;
        private readonly ILogger _logger;

        public Projector()
        {
            _geoprocess = new Geoprocess();
            _logger = ServiceLocator.Current.GetInstance<ILogger>();
        }

        public event EventHandler<GeoprocessExecutedEventArgs> ProjectExecuted;

        public void ProjectAsync(string inDataset, string outDataset, string outCoordinateSystem, string transformMethod)
        {

            try
            {
                // Only the coordinate system and transformation method are logged; the dataset
                // paths are not.
                _logger.Info("Projecting a dataset with coordinate system '{0}' and transformation method '{1}'.", outCoordinateSystem, transformMethod);

                _logger.Trace("Creating 'Project' object");

                _project = new Project(inDataset, outDataset, outCoordinateSystem);

                // A null or empty transformation method leaves transform_method at whatever
                // Project holds by default.
                if (!String.IsNullOrEmpty(transformMethod))
                {
                    _project.transform_method = transformMethod;
                }

                _logger.Trace("Setting 'GeoprocessExecuted' callback");

                _geoprocess.GeoprocessExecuted += OnProjectExecuted;

                _logger.Trace("Launching 'Project' tool asynchronously");

                _geoprocess.ExecuteAsync(_project);

                _logger.Trace("Finished launching 'Project' tool asynchronously");
            }
            catch (Exception ex)
            {
                _logger.Error("Launching 'Project' tool asynchronously failed", ex);
                // Launch failures detach the handler, are logged and rethrown; failures during
                // projection come back through ProjectExecuted.
                _geoprocess.GeoprocessExecuted -= OnProjectExecuted;
                throw;
            }
        }

        private void OnProjectExecuted(object sender, GeoprocessExecutedEventArgs e)
        {
            // Detaching first means one ExecuteAsync call forwards at most one ProjectExecuted.
            _geoprocess.GeoprocessExecuted -= OnProjectExecuted;

            if (ProjectExecuted != null)
            {
                ProjectExecuted(this, e);
            }
        }
    }
}
