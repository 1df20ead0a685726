/*
 * Runs the RepairGeometry geoprocessing tool on a set of features through a Geoprocess instance
 * and passes its completion on through RepairGeometryExecuted. RepairGeometryAsync builds the tool
 * and subscribes to the Geoprocess completion event before launching it. The handler unsubscribes
 * itself and then re-raises the arguments unchanged.
 */
using System;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using GalriTia;
using Utilities;

namespace GalriTia.Publish
{
    public class GeometryRepairer
    {
        #region Properties

        /// <summary>
        /// Created once and reused across calls. _repairGeometry holds the tool built by the most
        /// recent call.
        /// </summary>
        private readonly Geoprocess _geoprocess;
        private RepairGeometry _repairGeometry;

        #endregion Properties

        #region Constructors

        public GeometryRepairer()
        {
            _geoprocess = new Geoprocess();
        }

        #endregion Constructors

        #region Public Methods

        public event EventHandler<GeoprocessExecutedEventArgs> RepairGeometryExecuted;

        public void RepairGeometryAsync(string features, string deleteNull)
        {
            _repairGeometry = new RepairGeometry(features);
            _repairGeometry.delete_null = deleteNull;
            // Subscribe before ExecuteAsync: a launch failure raises the completion event
            // synchronously inside ExecuteAsync, and that event would be missed otherwise.
            _geoprocess.GeoprocessExecuted += OnRepairGeometryExecuted;
            _geoprocess.ExecuteAsync(_repairGeometry);
        }
        #endregion Public Methods

        #region Private Methods

        private void OnRepairGeometryExecuted(object sender, GeoprocessExecutedEventArgs e)
        {
            // Detach first so that a later call, which subscribes again, does not leave this
            // handler attached twice.
            _geoprocess.GeoprocessExecuted -= OnRepairGeometryExecuted;
 
            // Don't want to delete the inmemory features here, because we need to have the geodatabase & workspace still alive to
            // save the inmemory layer to a lyr file.
            if (RepairGeometryExecuted != null)
            {
                RepairGeometryExecuted(this, e);
            }
        }

        #endregion Private Methods
    }
}
