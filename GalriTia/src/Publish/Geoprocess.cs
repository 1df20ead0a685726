/*
 * Wraps an ArcObjects Geoprocessor so a caller can run one IGPProcess tool and receive its outcome
 * as a GeoprocessExecuted event carrying a wrapped copy of the result. Both Execute methods store
 * the tool in _tool and re-attach the ToolExecuted handler. GeoprocessingToolExecuted drops
 * results that do not match the stored tool and hands matches to
 * FinalizeGeoprocessingToolExecuted, which detaches handlers and raises the event. When
 * ExecuteAsync cannot launch the tool, it builds a failed GeoprocessResult and goes through the
 * same finalize path, so callers handle success and launch failure in one place.
 */
using System;
using System.Runtime.InteropServices;
using ESRI.ArcGIS.Geoprocessing;
using ESRI.ArcGIS.Geoprocessor;
using ESRI.ArcGIS.esriSystem;
using Utilities;

namespace GalriTia.Publish
{
    public class GeoprocessExecutedEventArgs : EventArgs
    {
        /// <summary>
        /// Subscribers receive a GeoprocessResult built in FinalizeGeoprocessingToolExecuted, never
        /// the Geoprocessor's own result object.
        /// </summary>
        public IGeoProcessorResult GPResult { get; set; }
    }

    /// <summary>
    /// Runs a geoprocessing tool and raises GeoprocessExecuted when it finishes or fails to launch.
    /// Geoprocessor handlers are attached in the constructor and detached after each completion;
    /// each run attaches the completion handler again, so an instance reports every run.
    /// </summary>
    public class Geoprocess
    {
        #region Properties

        /// <summary>
        /// _tool identifies which finished tool this instance reports on. Each Execute or
        /// ExecuteAsync call overwrites it.
        /// </summary>
        private readonly Geoprocessor _geoprocessor;
        private IGPProcess _tool;
        private readonly ILogger _logger;

        #endregion Properties

        #region Constructors

        public Geoprocess()
        {
            // AddOutputsToMap is off, so tool outputs are not added to the map document.
            _geoprocessor = new Geoprocessor { AddOutputsToMap = false };
            _geoprocessor.ToolboxChanged += GeoprocessingToolboxChanged;
            _geoprocessor.ToolExecuted += GeoprocessingToolExecuted;
            _geoprocessor.ToolExecuting += GeoprocessingToolExecuting;
            _geoprocessor.ProgressChanged += GeoprocessingProgressChanged;
            _geoprocessor.MessagesCreated += GeoprocessingMessagesCreated;
            _logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogger>();
        }

        #endregion Constructors

        #region Events

        public event EventHandler<GeoprocessExecutedEventArgs> GeoprocessExecuted;

        #endregion Events

        #region Public Methods

        public void ExecuteAsync(IGPProcess tool)
        {
            _tool = tool;
            // Removing before adding leaves exactly one ToolExecuted subscription, whether or not
            // an earlier finalize has already detached it.
            _geoprocessor.ToolExecuted -= GeoprocessingToolExecuted;
            _geoprocessor.ToolExecuted += GeoprocessingToolExecuted;
            bool hasError = false;
            try
            {
                _logger.Trace("Launching a tool asynchronously: " + _tool.ToolName);
                _geoprocessor.ExecuteAsync(_tool);
                _logger.Trace("Finished launching a tool asynchronously: " + _tool.ToolName);
            }
            catch (COMException comEx)
            {
                hasError = true;
                _logger.Error($"COM Error {comEx.ErrorCode} launching a tool asynchronously", comEx);
            }
            catch (Exception ex)
            {
                hasError = true;
                _logger.Error("Error launching a tool asynchronously", ex);
            }
            // When the launch threw, a failed result carrying an error message is built here and
            // finalized, so GeoprocessExecuted is raised before ExecuteAsync returns.
            if (hasError)
            {
                var gp = new GeoprocessResult();
                gp.Status = esriJobStatus.esriJobFailed;
                gp.AddErrorMessage("Error launching tool: " + _tool.ToolName);
                FinalizeGeoprocessingToolExecuted(gp);
            }
        }

        /// <summary>
        /// Synchronous counterpart of ExecuteAsync: launch errors are logged and rethrown to the
        /// caller instead of becoming a failed result. Nothing is returned, and the ToolExecuted
        /// handler is attached exactly as in ExecuteAsync.
        /// </summary>
        public void Execute(IGPProcess tool)
        {
            _tool = tool;
            _geoprocessor.ToolExecuted -= GeoprocessingToolExecuted;
            _geoprocessor.ToolExecuted += GeoprocessingToolExecuted;
            try
            {
                _logger.Trace("Launching a tool asynchronously: " + _tool.ToolName);
                // null is passed for the track-cancel argument.
                _geoprocessor.Execute(_tool, null);
                _logger.Trace("Finished launching a tool asynchronously: " + _tool.ToolName);
            }
            catch (Exception ex)
            {
                _logger.Error("Error launching a tool asynchronously: " + _tool.ToolName, ex);
                throw;
            }
        }
        #endregion Public Methods

        #region Private Methods

        private void GeoprocessingToolboxChanged(object sender, EventArgs e)
        {
        }

        private void GeoprocessingToolExecuted(object sender, ToolExecutedEventArgs e)
        {
            // A result is accepted only if it is an IGeoProcessorResult2, its tool name equals
            // _tool.ToolName, and the lowercased text of its first input ends with the lowercased
            // first entry of _tool.ParameterInfo. Example: an input of "C:\data\x.gdb\Roads" with
            // a first parameter of "roads" matches.
            var gpResult = e.GPResult as IGeoProcessorResult2;
            if (gpResult == null) return;
            if (_tool == null || !gpResult.Process.Tool.Name.Equals(_tool.ToolName)) return;
            string output = e.GPResult.GetInput(0).GetAsText().ToLower();
            string parameter = ((object[])_tool.ParameterInfo).GetValue(0).ToString().ToLower();
            // Non-matching results return silently and leave the handlers attached for the run
            // that is still awaited.
            if (!output.EndsWith(parameter)) return;
            
            FinalizeGeoprocessingToolExecuted(e.GPResult);
        }

        /// <summary>
        /// Detaches the handlers before raising the event, so further ToolExecuted events are
        /// ignored until the next Execute or ExecuteAsync re-attaches. Of the five handlers removed
        /// here, only ToolExecuted is attached again by those calls.
        /// </summary>
        private void FinalizeGeoprocessingToolExecuted(IGeoProcessorResult result)
        {
            _geoprocessor.ToolboxChanged -= GeoprocessingToolboxChanged;
            _geoprocessor.ToolExecuted -= GeoprocessingToolExecuted;
            _geoprocessor.ToolExecuting -= GeoprocessingToolExecuting;
            _geoprocessor.ProgressChanged -= GeoprocessingProgressChanged;
            _geoprocessor.MessagesCreated -= GeoprocessingMessagesCreated;

            if (GeoprocessExecuted != null)
            {
                GeoprocessExecuted(this, new GeoprocessExecutedEventArgs { GPResult = new GeoprocessResult(result) });
            }
        }

        private void GeoprocessingToolExecuting(object sender, ToolExecutingEventArgs e)
        {
        }

        private void GeoprocessingProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        private void GeoprocessingMessagesCreated(object sender, MessagesCreatedEventArgs e)
        {
        }

        #endregion Private Methods
    }
}
