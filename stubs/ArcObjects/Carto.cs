// A stand-in for ArcMap and its ArcObjects libraries: maps, layers, renderers and layer files
// (ESRI.ArcGIS.Carto). Only what the add-in and its host need.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessor;

namespace ESRI.ArcGIS.Carto
{
    #region Maps

    public interface IAnnotateMap
    {
        UID FeatureLayerPropertiesID { get; }
    }

    /// <summary>
    /// A map's label engine, known by the class id of its feature-layer properties. The parameterless
    /// one is the standard engine, which a new map uses.
    /// </summary>
    public class AnnotateMapClass : IAnnotateMap
    {
        private const string StandardFeatureLayerPropertiesID = "{01004145-0D1C-11D2-A26F-080009B6F22B}";

        public AnnotateMapClass() : this(StandardFeatureLayerPropertiesID)
        {
        }

        public AnnotateMapClass(string featureLayerPropertiesID)
        {
            FeatureLayerPropertiesID = new UIDClass { Value = featureLayerPropertiesID };
        }

        public UID FeatureLayerPropertiesID { get; private set; }
    }

    public interface IMap
    {
        string Name { get; set; }
        int LayerCount { get; }
        ILayer get_Layer(int Index);
        void AddLayer(ILayer Layer);
        IAnnotateMap AnnotationEngine { get; set; }
    }

    /// <summary>
    /// A map (data frame); AddLayer appends, so layers keep the order they were added in.
    /// </summary>
    public class MapClass : IMap
    {
        private readonly List<ILayer> _layers = new List<ILayer>();

        public string Name { get; set; } = "Layers";

        public int LayerCount => _layers.Count;

        public ILayer get_Layer(int Index) => _layers[Index];

        public void AddLayer(ILayer Layer) => _layers.Add(Layer);

        public IAnnotateMap AnnotationEngine { get; set; } = new AnnotateMapClass();
    }

    public interface IMaps
    {
        int Count { get; }
        IMap this[int Index] { get; }
        void Add(IMap Map);
    }

    public class MapsClass : IMaps
    {
        private readonly List<IMap> _maps = new List<IMap>();

        public int Count => _maps.Count;

        public IMap this[int Index] => _maps[Index];

        public void Add(IMap Map) => _maps.Add(Map);
    }

    #endregion Maps

    #region Layers

    public interface ILayer
    {
        string Name { get; set; }
        bool Visible { get; set; }
    }

    public interface IFeatureLayer : ILayer
    {
        IFeatureClass FeatureClass { get; set; }
        string DataSourceType { get; set; }
    }

    public interface IGeoFeatureLayer : IFeatureLayer
    {
        IFeatureRenderer Renderer { get; set; }
    }

    public interface ILayerGeneralProperties
    {
        string LayerDescription { get; set; }
    }

    public interface IDataLayer { }
    public interface IDataLayer2 : IDataLayer { }

    public interface ICompositeLayer
    {
        int Count { get; }
        ILayer get_Layer(int Index);
    }

    public interface IGroupLayer : ILayer
    {
        void Add(ILayer Layer);
    }

    // Other kinds of layer, known here by type only.
    public interface IACFeatureLayer { }
    public interface IACLayer { }
    public interface IACImageLayer { }
    public interface IACAcetateLayer { }
    public interface IAnnotationLayer { }
    public interface IAnnotationSublayer { }
    public interface ICadLayer { }
    public interface ICadastralFabricLayer { }
    public interface ICompositeGraphicsLayer { }
    public interface ICoverageAnnotationLayer { }
    public interface IDimensionLayer { }
    public interface IFDOGraphicsLayer { }
    public interface IGdbRasterCatalogLayer { }
    public interface IGraphicsLayer { }
    public interface IIMSSubLayer { }
    public interface IIMSMapLayer { }
    public interface IMapServerLayer { }
    public interface IMapServerSublayer { }
    public interface INetworkLayer { }
    public interface IRasterLayer { }
    public interface IRasterCatalogLayer { }
    public interface ITemporaryLayer { }
    public interface ITerrainLayer { }
    public interface ITinLayer { }
    public interface ITopologyLayer { }
    public interface IWMSLayer { }
    public interface IWMSGroupLayer { }
    public interface IWMSMapLayer { }
    public interface IDynamicLayer { }

    /// <summary>
    /// A layer over a feature class. Unless set, DataSourceType comes from the feature class
    /// ("Shapefile Feature Class"), and is empty without one.
    /// </summary>
    [Serializable]
    public class FeatureLayerClass : IGeoFeatureLayer, ILayerGeneralProperties, IDataLayer2
    {
        private string _dataSourceType;

        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public IFeatureClass FeatureClass { get; set; }
        public IFeatureRenderer Renderer { get; set; }
        public string LayerDescription { get; set; }

        public string DataSourceType
        {
            get
            {
                if (_dataSourceType != null)
                    return _dataSourceType;
                return FeatureClass is ShapefileFeatureClass ? "Shapefile Feature Class" : string.Empty;
            }
            set { _dataSourceType = value; }
        }
    }

    [Serializable]
    public class GroupLayerClass : IGroupLayer, ICompositeLayer, ILayerGeneralProperties
    {
        private readonly List<ILayer> _layers = new List<ILayer>();

        public string Name { get; set; }
        public bool Visible { get; set; } = true;
        public string LayerDescription { get; set; }

        public int Count => _layers.Count;

        public ILayer get_Layer(int Index) => _layers[Index];

        public void Add(ILayer Layer) => _layers.Add(Layer);

        /// <summary>
        /// The layer and, depth first, every layer below it.
        /// </summary>
        internal static IEnumerable<ILayer> Walk(ILayer layer)
        {
            yield return layer;
            var composite = layer as ICompositeLayer;
            if (composite != null)
            {
                for (var i = 0; i < composite.Count; i++)
                {
                    foreach (var subLayer in Walk(composite.get_Layer(i)))
                        yield return subLayer;
                }
            }
        }
    }

    #endregion Layers

    #region Renderers

    /// <summary>
    /// In this stub the renderer has no members; the ArcObjects interface also declares drawing
    /// members such as Draw.
    /// </summary>
    public interface IFeatureRenderer
    {
    }

    public interface ISimpleRenderer : IFeatureRenderer
    {
        ISymbol Symbol { get; set; }
        string Label { get; set; }
    }

    [Serializable]
    public class SimpleRendererClass : ISimpleRenderer
    {
        public ISymbol Symbol { get; set; }
        public string Label { get; set; }
    }

    public interface IUniqueValueRenderer : IFeatureRenderer
    {
        int FieldCount { get; set; }
        string get_Field(int index);
        void set_Field(int index, string field);
        int ValueCount { get; }
        string get_Value(int index);
        void AddValue(string value, string heading, ISymbol symbol);
        ISymbol get_Symbol(string value);
        void set_Symbol(string value, ISymbol symbol);
        string get_Label(string value);
        void set_Label(string value, string label);
        bool UseDefaultSymbol { get; set; }
        ISymbol DefaultSymbol { get; set; }
        string DefaultLabel { get; set; }
    }

    /// <summary>
    /// Symbols by value, in the order the values were added; a value's label starts as the value.
    /// Reading the symbol or label of a value never added gives null.
    /// </summary>
    [Serializable]
    public class UniqueValueRendererClass : IUniqueValueRenderer
    {
        private string[] _fields = new string[0];
        private readonly List<string> _values = new List<string>();
        private readonly Dictionary<string, ISymbol> _symbols = new Dictionary<string, ISymbol>();
        private readonly Dictionary<string, string> _labels = new Dictionary<string, string>();

        public int FieldCount
        {
            get { return _fields.Length; }
            set { Array.Resize(ref _fields, value); }
        }

        public string get_Field(int index) => _fields[index];

        public void set_Field(int index, string field) => _fields[index] = field;

        public int ValueCount => _values.Count;

        public string get_Value(int index) => _values[index];

        public void AddValue(string value, string heading, ISymbol symbol)
        {
            if (!_values.Contains(value))
                _values.Add(value);
            _symbols[value] = symbol;
            _labels[value] = value;
        }

        public ISymbol get_Symbol(string value)
        {
            ISymbol symbol;
            return _symbols.TryGetValue(value, out symbol) ? symbol : null;
        }

        public void set_Symbol(string value, ISymbol symbol) => _symbols[value] = symbol;

        public string get_Label(string value)
        {
            string label;
            return _labels.TryGetValue(value, out label) ? label : null;
        }

        public void set_Label(string value, string label) => _labels[value] = label;

        public bool UseDefaultSymbol { get; set; }
        public ISymbol DefaultSymbol { get; set; }
        public string DefaultLabel { get; set; } = "<all other values>";
    }

    public interface IClassBreaksRenderer : IFeatureRenderer
    {
        string Field { get; set; }
        int BreakCount { get; set; }
        double MinimumBreak { get; set; }
        double get_Break(int index);
        void set_Break(int index, double value);
        ISymbol get_Symbol(int index);
        void set_Symbol(int index, ISymbol symbol);
        string get_Label(int index);
        void set_Label(int index, string label);
    }

    /// <summary>
    /// Classes by upper break; setting BreakCount keeps the first breaks and their symbols and labels.
    /// </summary>
    [Serializable]
    public class ClassBreaksRendererClass : IClassBreaksRenderer
    {
        private double[] _breaks = new double[0];
        private ISymbol[] _symbols = new ISymbol[0];
        private string[] _labels = new string[0];

        public string Field { get; set; }
        public double MinimumBreak { get; set; }

        public int BreakCount
        {
            get { return _breaks.Length; }
            set
            {
                Array.Resize(ref _breaks, value);
                Array.Resize(ref _symbols, value);
                Array.Resize(ref _labels, value);
            }
        }

        public double get_Break(int index) => _breaks[index];

        public void set_Break(int index, double value) => _breaks[index] = value;

        public ISymbol get_Symbol(int index) => _symbols[index];

        public void set_Symbol(int index, ISymbol symbol) => _symbols[index] = symbol;

        public string get_Label(int index) => _labels[index];

        public void set_Label(int index, string label) => _labels[index] = label;
    }

    #endregion Renderers

    #region Layer files

    public interface ILayerFile
    {
        void Open(string Filename);
        ILayer Layer { get; set; }
        void Close();
    }

    /// <summary>
    /// Reads a layer file (.lyr: the layer serialized with all it holds) or a layer package (.lpk: a
    /// zip of the layer file and, under data\&lt;n&gt;, the files of the n-th feature class met in
    /// the layer). A package is unpacked into the folder beside it named after it with "_lpk"
    /// (roads.lpk: roads_lpk), and its layer's feature classes point at the data there.
    /// </summary>
    public class LayerFileClass : ILayerFile
    {
        public ILayer Layer { get; set; }

        public void Open(string Filename)
        {
            if (!File.Exists(Filename))
                throw new FileNotFoundException("Layer file not found: " + Filename, Filename);

            if (!Filename.EndsWith(".lpk", StringComparison.OrdinalIgnoreCase))
            {
                Layer = Read(Filename);
                return;
            }
            var folder = Filename.Substring(0, Filename.Length - 4) + "_lpk";
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
            Layer = Read(Unpack(Filename, folder));
            var featureClasses = FeatureClasses(Layer);
            for (var i = 0; i < featureClasses.Count; i++)
                featureClasses[i].Path = Path.Combine(folder, "data", i.ToString(), GPTools.FileName(featureClasses[i].Path));
        }

        public void Close() => Layer = null;

        internal static void Write(ILayer layer, string path)
        {
            using (var stream = File.Create(path))
                new BinaryFormatter().Serialize(stream, layer);
        }

        /// <summary>
        /// This stub reads and writes layers with .NET binary serialization, so it opens only files
        /// written by its own Write or Pack. ArcObjects instead reads the .lyr files that ArcMap
        /// saves.
        /// </summary>
        private static ILayer Read(string path)
        {
            using (var stream = File.OpenRead(path))
                return (ILayer)new BinaryFormatter().Deserialize(stream);
        }

        /// <summary>
        /// Packs the layer with its data; a feature class whose shapefile is missing fails it.
        /// </summary>
        internal static void Pack(ILayer layer, string layerName, string lpkPath)
        {
            var featureClasses = FeatureClasses(layer);
            foreach (var featureClass in featureClasses)
            {
                if (!File.Exists(featureClass.Path))
                    throw new FileNotFoundException("Data source not found: " + featureClass.Path, featureClass.Path);
            }
            using (var zip = new ZipArchive(File.Create(lpkPath), ZipArchiveMode.Create))
            {
                using (var stream = zip.CreateEntry(layerName + ".lyr").Open())
                    new BinaryFormatter().Serialize(stream, layer);
                for (var i = 0; i < featureClasses.Count; i++)
                {
                    foreach (var file in featureClasses[i].Files())
                    {
                        using (var stream = zip.CreateEntry("data/" + i + "/" + GPTools.FileName(file)).Open())
                        using (var source = File.OpenRead(file))
                            source.CopyTo(stream);
                    }
                }
            }
        }

        /// <summary>
        /// Unpacks a package into the folder and gives the path of its layer file there.
        /// </summary>
        internal static string Unpack(string lpkPath, string folder)
        {
            string layerFile = null;
            using (var zip = new ZipArchive(File.OpenRead(lpkPath), ZipArchiveMode.Read))
            {
                foreach (var entry in zip.Entries)
                {
                    var path = Path.Combine(folder, entry.FullName.Replace('/', Path.DirectorySeparatorChar));
                    Directory.CreateDirectory(Path.GetDirectoryName(path));
                    using (var stream = entry.Open())
                    using (var target = File.Create(path))
                        stream.CopyTo(target);
                    if (layerFile == null && entry.FullName.EndsWith(".lyr"))
                        layerFile = path;
                }
            }
            if (layerFile == null)
                throw new InvalidDataException("No layer file in package " + lpkPath);
            return layerFile;
        }

        private static List<ShapefileFeatureClass> FeatureClasses(ILayer layer) => GroupLayerClass.Walk(layer).OfType<IFeatureLayer>().Select(x => x.FeatureClass).OfType<ShapefileFeatureClass>().ToList();
    }

    #endregion Layer files
}
