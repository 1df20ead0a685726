/*
 * Finds a layer by name in the open ArcMap document, sets its description to the layer name if it
 * has none, and saves it asynchronously to a .lyr file in the temp directory. Saving is delegated
 * to a LayerFileSaver. Its completion event is forwarded as CreateLayerFileExecuted, with the
 * saver as sender.
 */
using System;
using System.IO;
using ESRI.ArcGIS.Carto;
using CommonServiceLocator;
using Utilities;

namespace GalriTia.Publish
{
    public partial class LayerFileCreator
    {
        #region Properties
        private readonly ILogger _logger;
        private readonly string _tempDir;
        /// <summary>
        /// Holds the saver from the latest call so the completion handler can unsubscribe from it.
        /// </summary>
        private LayerFileSaver _saver;
        #endregion Properties

        #region Constructors

        public LayerFileCreator(string tempDir)
        {
            _logger = ServiceLocator.Current.GetInstance<ILogger>();
            _tempDir = tempDir;
        }

        #endregion Constructors

        #region Public Methods

        public event EventHandler<GeoprocessExecutedEventArgs> CreateLayerFileExecuted;

        /// <summary>
        /// Throws if no layer matches and rethrows failures from the description step. The outcome
        /// of the save itself arrives only through CreateLayerFileExecuted.
        /// </summary>
        public void CreateLayerFileAsync(string layerName, string layerFileName, string folderName)
        {
            var layer = FindLayer(layerName);
            if (layer == null)
            {
                throw new Exception();
            }

            // Create the layer description if needed
            try
            {
                var layerProps = (ILayerGeneralProperties)layer;
                // Only an empty or null description is replaced, so an existing description is
                // kept. If the layer does not implement ILayerGeneralProperties, the cast throws,
                // and the exception is logged and rethrown.
                if (String.IsNullOrEmpty(layerProps.LayerDescription))
                {
                    layerProps.LayerDescription = layerName;
                }
            }
            catch (Exception ex)
            {
                _logger.Error("Error getting layer description for " + layerName, ex);
                throw;
            }
            // Example: a tempDir of C:\tmp and a layerFileName of roads give C:\tmp\roads.lyr.
            var layerFilePath = string.Format("{0}\\{1}.lyr", _tempDir, layerFileName);
            SaveToLayerFileAsync(layerName, layerFilePath);
        }

        private void SaveToLayerFileAsync(string layerName, string layerFilePath)
        {
            // A path without the .lyr extension returns silently, and in that case no completion
            // event is ever raised.
            if (Path.GetExtension(layerFilePath) != ".lyr")
            {
                return;
            }
            // Any existing file at the path is deleted first, so the save starts with no file
            // there.
            if (File.Exists(layerFilePath))
            {
                File.Delete(layerFilePath);
            }
            _saver = new LayerFileSaver();
            _saver.SaveToLayerFileExecuted += OnSaveToLayerFileExecuted;
            _saver.SaveToLayerFileAsync(layerName, layerFilePath);
        }

        /// <summary>
        /// Forwards the saver, not this object, as the sender.
        /// </summary>
        private void OnSaveToLayerFileExecuted(object sender, GeoprocessExecutedEventArgs e)
        {
            _saver.SaveToLayerFileExecuted -= OnSaveToLayerFileExecuted;
            if (CreateLayerFileExecuted != null)
            {
                CreateLayerFileExecuted(sender, e);
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Walks every map in the document and each top-level layer in order, returning the first
        /// layer FindMatchingLayer reports. Returns null when the document is not an IMxDocument or
        /// nothing matches.
        /// </summary>
        private ILayer FindLayer(string layerName)
        {
            var doc = ArcMap.Application.Document as ESRI.ArcGIS.ArcMapUI.IMxDocument;
            if (doc != null)
            {
                var maps = doc.Maps;
                for (var i = 0; i < maps.Count; i++)
                {
                    var map = maps[i];
                    for (var j = 0; j < map.LayerCount; j++)
                    {
                        var layer = map.get_Layer(j);
                        var foundLayer = FindMatchingLayer(layerName, layer);
                        if (foundLayer != null)
                        {
                            return foundLayer;
                        }
                    }
                }
            }
            return null;
        }

    #endregion Private Methods
    }
}
