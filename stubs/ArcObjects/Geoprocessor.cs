// A stand-in for ArcMap and its ArcObjects libraries: the managed geoprocessor that runs tools
// (ESRI.ArcGIS.Geoprocessor). Only what the add-in and its host need. The tools are the plain
// ones of DataManagementTools and ConversionTools; they work on the current document of the
// stand-in host (HostApplication.Current).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessing;

namespace ESRI.ArcGIS.Geoprocessor
{
    /// <summary>
    /// A tool: its name and its parameter values (object[]), the input first.
    /// </summary>
    public interface IGPProcess
    {
        string ToolName { get; }
        object ParameterInfo { get; }
    }

    public class ToolExecutingEventArgs : EventArgs
    {
        public IGeoProcessorResult GPResult { get; internal set; }
    }

    public class ToolExecutedEventArgs : EventArgs
    {
        public IGeoProcessorResult GPResult { get; internal set; }
    }

    public class ProgressChangedEventArgs : EventArgs
    {
        public IGeoProcessorResult GPResult { get; internal set; }
        public int ProgressPercentage { get; internal set; }
    }

    public class MessagesCreatedEventArgs : EventArgs
    {
        public IGPMessages GPMessages { get; internal set; }
    }

    /// <summary>
    /// Runs tools. Execute runs one and raises ToolExecuting, MessagesCreated, ProgressChanged and
    /// ToolExecuted during the call; ExecuteAsync returns at once and runs it on a worker thread,
    /// which raises them. A tool that can't do its work gives a failed result (esriJobFailed) whose
    /// messages say why; neither call throws for it. A tool the host doesn't have can't be launched:
    /// both calls throw a COMException. Outputs are not added to the map.
    /// </summary>
    public class Geoprocessor
    {
        public bool AddOutputsToMap { get; set; } = true;

#pragma warning disable 67 // The toolboxes here never change.
        public event EventHandler ToolboxChanged;
#pragma warning restore 67
        public event EventHandler<ToolExecutingEventArgs> ToolExecuting;
        public event EventHandler<ToolExecutedEventArgs> ToolExecuted;
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;
        public event EventHandler<MessagesCreatedEventArgs> MessagesCreated;

        public IGeoProcessorResult Execute(IGPProcess process, ITrackCancel trackCancel)
        {
            var result = Launch(process);
            Run(process, result);
            return result;
        }

        public IGeoProcessorResult ExecuteAsync(IGPProcess process)
        {
            var result = Launch(process);
            Task.Run(() => Run(process, result));
            return result;
        }

        private static GeoProcessorResult Launch(IGPProcess process)
        {
            if (!(process is IGPToolRunner))
                throw new COMException("Tool not available: " + process.ToolName, unchecked((int)0x80004005));
            return new GeoProcessorResult(process.ToolName);
        }

        private void Run(IGPProcess process, GeoProcessorResult result)
        {
            Raise(ToolExecuting, new ToolExecutingEventArgs { GPResult = result });
            result.Run(process);
            Raise(MessagesCreated, new MessagesCreatedEventArgs { GPMessages = result.GetResultMessages() });
            Raise(ProgressChanged, new ProgressChangedEventArgs { GPResult = result, ProgressPercentage = 100 });
            Raise(ToolExecuted, new ToolExecutedEventArgs { GPResult = result });
        }

        private void Raise<T>(EventHandler<T> handler, T e)
        {
            if (handler != null)
                handler(this, e);
        }
    }

    /// <summary>
    /// What a tool of this stand-in does when run; it records its inputs and outputs in the result
    /// and throws when it can't do its work.
    /// </summary>
    internal interface IGPToolRunner
    {
        void Run(GeoProcessorResult result);
    }

    /// <summary>
    /// The result of one tool run: status, inputs, outputs and messages.
    /// </summary>
    internal class GeoProcessorResult : IGeoProcessorResult2, IGPToolProcess, IGPTool
    {
        private readonly List<IGPValue> _inputs = new List<IGPValue>();
        private readonly List<IGPValue> _outputs = new List<IGPValue>();
        private readonly GPMessages _messages = new GPMessages();
        private bool _cancelled;

        public GeoProcessorResult(string toolName)
        {
            Name = toolName;
            Status = esriJobStatus.esriJobSubmitted;
            ResultID = Guid.NewGuid().ToString();
        }

        public string Name { get; private set; }
        public esriJobStatus Status { get; private set; }
        public string ResultID { get; private set; }

        public IGPToolProcess Process => this;

        public IGPTool Tool => this;

        public object ReturnValue => _outputs.Count > 0 ? _outputs[0].GetAsText() : null;

        public int InputCount => _inputs.Count;

        public int OutputCount => _outputs.Count;

        public int MessageCount => _messages.Count;

        public int MaxSeverity => Enumerable.Range(0, MessageCount).Select(GetSeverity).DefaultIfEmpty(0).Max();

        public IGPValue GetInput(int Index) => _inputs[Index];

        public IGPValue GetOutput(int Index) => _outputs[Index];

        public IGPMessages GetResultMessages() => _messages;

        public string GetMessage(int Index) => _messages.GetMessage(Index).Description;

        /// <summary>
        /// The messages of that severity or worse (0 all, 1 warnings and errors, 2 errors), one a line.
        /// </summary>
        public string GetMessages(int severity) => string.Join(Environment.NewLine, Enumerable.Range(0, MessageCount).Where(i => GetSeverity(i) >= severity).Select(GetMessage));

        /// <summary>
        /// 0 for information, 1 for a warning, 2 for an error.
        /// </summary>
        public int GetSeverity(int Index)
        {
            var message = _messages.GetMessage(Index);
            return message.IsError() ? 2 : message.IsWarning() ? 1 : 0;
        }

        public int GetReturnCode(int Index) => _messages.GetMessage(Index).ErrorCode;

        /// <summary>
        /// A run not yet finished ends cancelled.
        /// </summary>
        public void Cancel() => _cancelled = true;

        public string GetMapImageURL(ILongArray pParamIndexes, int Height, int Width, int resolution) => throw new NotSupportedException("A tool result here has no map image.");

        internal void AddInput(object value) => _inputs.Add(new GPValue(value));

        internal void AddOutput(object value) => _outputs.Add(new GPValue(value));

        private void AddMessage(string description, esriGPMessageType type, int errorCode = 0)
        {
            _messages.Add(new GPMessage { Description = description, Type = type, ErrorCode = errorCode });
        }

        internal void Run(IGPProcess process)
        {
            Status = esriJobStatus.esriJobExecuting;
            var parameters = process.ParameterInfo as object[] ?? new object[0];
            AddMessage("Executing: " + Name + " " + string.Join(" ", parameters.Select(GPTools.Text)), esriGPMessageType.esriGPMessageTypeInformative);
            try
            {
                ((IGPToolRunner)process).Run(this);
                Status = _cancelled ? esriJobStatus.esriJobCancelled : esriJobStatus.esriJobSucceeded;
                AddMessage("Succeeded: " + Name, esriGPMessageType.esriGPMessageTypeInformative);
            }
            catch (Exception exception)
            {
                AddMessage(exception.Message, esriGPMessageType.esriGPMessageTypeError, -1);
                AddMessage("Failed to execute (" + Name + ").", esriGPMessageType.esriGPMessageTypeError, -1);
                Status = esriJobStatus.esriJobFailed;
            }
        }
    }

    /// <summary>
    /// What the tools share: finding the layers and shapefiles their inputs name, and copying
    /// shapefiles.
    /// </summary>
    internal static class GPTools
    {
        internal static string Text(object value) => value == null ? string.Empty : value.ToString();

        /// <summary>
        /// The file name of a path written with either separator.
        /// </summary>
        internal static string FileName(string path)
        {
            return path.Substring(path.LastIndexOfAny(new[] { '/', '\\' }) + 1);
        }

        /// <summary>
        /// Throws unless the folder that a file path lies in exists.
        /// </summary>
        internal static void RequireFolder(string path)
        {
            var folder = path.Substring(0, Math.Max(0, path.LastIndexOfAny(new[] { '/', '\\' })));
            if (folder.Length > 0 && !Directory.Exists(folder))
                throw new DirectoryNotFoundException("Output folder not found: " + folder);
        }

        /// <summary>
        /// A layer given by its .lyr or .lpk file, or by name: the first layer of that name in the
        /// maps of the current document, each searched depth first.
        /// </summary>
        internal static ILayer Layer(object input)
        {
            var name = Text(input);
            if ((name.EndsWith(".lyr", StringComparison.OrdinalIgnoreCase) || name.EndsWith(".lpk", StringComparison.OrdinalIgnoreCase)) && File.Exists(name))
            {
                var layerFile = new LayerFileClass();
                layerFile.Open(name);
                return layerFile.Layer;
            }
            var application = HostApplication.Current;
            if (application != null && application.Document != null)
            {
                var maps = application.Document.Maps;
                for (var i = 0; i < maps.Count; i++)
                {
                    for (var j = 0; j < maps[i].LayerCount; j++)
                    {
                        var layer = GroupLayerClass.Walk(maps[i].get_Layer(j)).FirstOrDefault(x => x.Name == name);
                        if (layer != null)
                            return layer;
                    }
                }
            }
            throw new ArgumentException("Dataset " + name + " does not exist or is not supported");
        }

        /// <summary>
        /// The shapefiles an input names: a .shp path, or the feature classes of a layer (see Layer).
        /// </summary>
        internal static List<ShapefileFeatureClass> FeatureClasses(object input)
        {
            var name = Text(input);
            if (name.EndsWith(".shp", StringComparison.OrdinalIgnoreCase))
                return new List<ShapefileFeatureClass> { new ShapefileFeatureClass(name) };

            var featureClasses = GroupLayerClass.Walk(Layer(input)).OfType<IFeatureLayer>().Select(x => x.FeatureClass as ShapefileFeatureClass).ToList();
            if (featureClasses.Count == 0 || featureClasses.Contains(null))
                throw new ArgumentException("Dataset " + name + " is not feature data");
            var missing = featureClasses.FirstOrDefault(x => !File.Exists(x.Path));
            if (missing != null)
                throw new FileNotFoundException("Shapefile not found: " + missing.Path, missing.Path);
            return featureClasses;
        }

        /// <summary>
        /// The one shapefile an input names.
        /// </summary>
        internal static ShapefileFeatureClass FeatureClass(object input)
        {
            var featureClasses = FeatureClasses(input);
            if (featureClasses.Count > 1)
                throw new ArgumentException("Dataset " + Text(input) + " holds more than one feature class");
            return featureClasses[0];
        }

        /// <summary>
        /// Copies the files of a shapefile (those with the given extensions, or all) to the target
        /// path without extension, replacing files there.
        /// </summary>
        internal static void Copy(ShapefileFeatureClass featureClass, string targetBasePath, params string[] extensions)
        {
            foreach (var file in featureClass.Files())
            {
                var extension = file.Substring(featureClass.BasePath.Length);
                if (extensions.Length == 0 || extensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
                    File.Copy(file, targetBasePath + extension, true);
            }
        }
    }
}
