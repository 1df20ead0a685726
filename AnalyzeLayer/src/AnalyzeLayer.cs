/*
 * Reads a layer package named after a layer from a temporary folder, has AnalyzeMap extract its
 * symbology, and writes that symbology as an SLD style to style.sld in a subfolder named after the
 * layer. Any exception is logged and gives a return code of -1; 0 means the style was written.
 */
using System.IO;
using ESRI.ArcGIS.Carto;
using Utilities;

namespace AnalyzeLayer
{
    public class AnalyzeLayer
    {
        private readonly ILogger _logger;
        private readonly string _tempDir;

        public AnalyzeLayer(ILogger logger, string tempDir)
        {
            _logger = logger;
            _tempDir = tempDir;
        }

        public int Analyze(string layerName)
        {
            var returnCode = -1;

            // With tempDir C:\tmp and layer roads this is C:\tmp\roads.lpk, and the style goes to
            // C:\tmp\roads\style.sld.
            var lpkFilePath = _tempDir + "\\" + layerName + ".lpk";

            try
            {
                ILayerFile layerFile = new LayerFileClass();
                layerFile.Open(lpkFilePath);
                var layer = layerFile.Layer;

                var analyzeMap = new AnalyzeMap(_logger, new ArcObjectFactory());
                Symbology symbology;
                // The layer file is closed once the symbology is read, or fails to be read, before
                // the style is written.
                try
                {
                    symbology = analyzeMap.AnalyzeALayer(layer, layerName, _tempDir);
                }
                finally
                {
                    layerFile.Close();
                }

                var sldFile = new SLDFile(_logger);
                using (var sldStream = GetSldStream(_tempDir + "\\" + layerName))
                {
                    sldFile.writeSLD(symbology, sldStream, layerName);
                }

                returnCode = 0;
            }
            catch (System.Exception exception)
            {
                _logger.Error(string.Format("Error analyzing layer file {0}", lpkFilePath), exception);
            }

            return returnCode;
        }

        /// <summary>
        /// The returned stream replaces any existing file, and the caller must close it.
        /// </summary>
        public Stream GetSldStream(string sldDir)
        {
            var sldFilePath = sldDir + "\\style.sld";
            return new FileStream(sldFilePath, FileMode.Create);
        }
    }
}
