/*
 * Runs the ExtractPackage tool asynchronously to unpack a package into an output folder. It
 * forwards the tool's completion args through ExtractPackageExecuted after the per-call handler
 * detaches itself. Exceptions raised while building or launching the tool are logged and rethrown
 * to the caller.
 */
using Utilities;
using ESRI.ArcGIS.DataManagementTools;
using System;
using CommonServiceLocator;

namespace GalriTia.Publish
{
    public class PackageExtractor
    {
        private readonly Geoprocess _geoprocess;
        private ExtractPackage _extractPackage;
        private readonly ILogger _logger;

        public PackageExtractor()
        {
            _geoprocess = new Geoprocess();
            // Resolving the logger needs the service locator set up with an ILogger before this
            // constructor runs.
            _logger = ServiceLocator.Current.GetInstance<ILogger>();
        }

        public event EventHandler<GeoprocessExecutedEventArgs> ExtractPackageExecuted;

        public void ExtractPackageAsync(string package, string outputFolder)
        {

            try
            {
                _extractPackage = new ExtractPackage(package, outputFolder);

                _geoprocess.GeoprocessExecuted += OnExtractPackageExecuted;

                _geoprocess.ExecuteAsync(_extractPackage);
            }
            catch (Exception ex)
            {
                _logger.Error("Error extracting package", ex);
                // throw; keeps the original stack trace.
                throw;
            }
        }

        private void OnExtractPackageExecuted(object sender, GeoprocessExecutedEventArgs e)
        {
            _geoprocess.GeoprocessExecuted -= OnExtractPackageExecuted;

            if (ExtractPackageExecuted != null)
            {
                ExtractPackageExecuted(this, e);
            }
        }
    }
}
