// A stand-in for ArcMap and its ArcObjects libraries: feature classes and geoprocessing values and
// messages (ESRI.ArcGIS.Geodatabase). Only what the add-in and its host need.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Geometry;

namespace ESRI.ArcGIS.Geodatabase
{
    #region Feature classes

    public interface IFeatureClass
    {
    }

    public interface IGeoDataset
    {
        ISpatialReference SpatialReference { get; }
    }

    /// <summary>
    /// A feature class over a shapefile on disk (its .shp path). The spatial reference is read from
    /// the .prj beside it when the class is opened; without one it is unknown.
    /// </summary>
    [Serializable]
    public class ShapefileFeatureClass : IFeatureClass, IGeoDataset
    {
        private static readonly string[] Extensions = { ".shp", ".shx", ".dbf", ".prj", ".cpg", ".sbn", ".sbx", ".shp.xml" };

        public ShapefileFeatureClass(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("Shapefile not found: " + path, path);
            Path = path;
            var prj = BasePath + ".prj";
            SpatialReference = File.Exists(prj)
                ? new SpatialReferenceEnvironment().CreateESRISpatialReferenceFromPRJFile(prj)
                : new UnknownCoordinateSystemClass();
        }

        /// <summary>
        /// The .shp path.
        /// </summary>
        public string Path { get; set; }

        public ISpatialReference SpatialReference { get; private set; }

        /// <summary>
        /// The .shp path without its extension.
        /// </summary>
        internal string BasePath => Path.Substring(0, Path.Length - System.IO.Path.GetExtension(Path).Length);

        /// <summary>
        /// The files of the shapefile that exist: .shp, .shx, .dbf, .prj and the optional parts.
        /// </summary>
        internal IEnumerable<string> Files()
        {
            var basePath = BasePath;
            return Extensions.Select(x => basePath + x).Where(File.Exists).ToList();
        }
    }

    #endregion Feature classes

    #region Geoprocessing values and messages

    public interface IGPValue
    {
        string GetAsText();
    }

    internal class GPValue : IGPValue
    {
        private readonly string _text;

        public GPValue(object value) => _text = value == null ? string.Empty : value.ToString();

        public string GetAsText() => _text;
    }

    public enum esriGPMessageType
    {
        esriGPMessageTypeInformative = 0,
        esriGPMessageTypeWarning = 50,
        esriGPMessageTypeError = 100
    }

    public interface IGPMessage
    {
        string Description { get; set; }
        esriGPMessageType Type { get; set; }
        int ErrorCode { get; set; }
        bool IsError();
        bool IsWarning();
    }

    public class GPMessage : IGPMessage
    {
        public string Description { get; set; }
        public esriGPMessageType Type { get; set; }
        public int ErrorCode { get; set; }

        public bool IsError() => Type == esriGPMessageType.esriGPMessageTypeError;

        public bool IsWarning() => Type == esriGPMessageType.esriGPMessageTypeWarning;
    }

    public interface IGPMessages
    {
        int Count { get; }
        IGPMessage GetMessage(int Index);
        void Add(IGPMessage message);
    }

    public class GPMessages : IGPMessages
    {
        private readonly List<IGPMessage> _messages = new List<IGPMessage>();

        public int Count => _messages.Count;

        public IGPMessage GetMessage(int Index) => _messages[Index];

        public void Add(IGPMessage message) => _messages.Add(message);
    }

    #endregion Geoprocessing values and messages
}
