using System;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalriTia.Model;
using GalriTia.Properties;
using Utilities;

namespace GalriTia.Publish
{
    public class AnalyzeLayerEventArgs : EventArgs
    {
        public bool Success { get; set;}
        public string Result { get; set; }
    }

    /// <summary>
    /// Runs AnalyzeLayer.Analyze on a background task and reports the outcome through
    /// AnalyzeLayerExecuted.
    /// </summary>
    public class LayerAnalyzer
    {
        #region Properties

        private ILogger logger;
        private DirectoryManager directoryManager;

        #endregion Properties

        #region Constructors

        public LayerAnalyzer()
        {
            logger = CommonServiceLocator.ServiceLocator.Current.GetInstance<ILogger>();
            directoryManager = CommonServiceLocator.ServiceLocator.Current.GetInstance<DirectoryManager>();
        }

        #endregion Constructors

        #region Public Methods

        public event EventHandler<AnalyzeLayerEventArgs> AnalyzeLayerExecuted;

        public void AnalyzeLayerAsync(string layerName, string tempDir)
        {
            // Analyze the features in the layer
            var task = System.Threading.Tasks.Task.Factory.StartNew(() => new AnalyzeLayer.AnalyzeLayer(logger, tempDir).Analyze(layerName), System.Threading.Tasks.TaskCreationOptions.None);
            // The event fires whether Analyze returns or throws. Success is true only for a
            // return code of 0, so a thrown exception reports failure, and Result is left unset.
            // Handlers may run off the UI thread.
            task.ContinueWith(previousTask =>
                {
                    var code = previousTask.Exception == null ? previousTask.Result : -1;
                    if (this.AnalyzeLayerExecuted != null)
                    {
                        var eventArgs = new AnalyzeLayerEventArgs() { Success = code == 0 };
                        this.AnalyzeLayerExecuted(this, eventArgs);
                    }
                }
            );
        }

        #endregion Public Methods
    }
}
