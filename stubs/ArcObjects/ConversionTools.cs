// A stand-in for ArcMap and its ArcObjects libraries: the conversion tool the add-in runs
// (ESRI.ArcGIS.ConversionTools). A plain version that copies shapefiles.
using System.IO;
using ESRI.ArcGIS.Geoprocessor;

namespace ESRI.ArcGIS.ConversionTools
{
    /// <summary>
    /// Copies the shapefiles of the input features (";"-separated: .shp paths, layers by name, layer
    /// files or packages) into the output folder, each under its own file name.
    /// </summary>
    public class FeatureClassToShapefile : IGPProcess, IGPToolRunner
    {
        public FeatureClassToShapefile(object Input_Features, object Output_Folder)
        {
            this.Input_Features = Input_Features;
            this.Output_Folder = Output_Folder;
        }

        public object Input_Features { get; set; }
        public object Output_Folder { get; set; }
        public object Derived_Output { get; set; }

        public string ToolName => "FeatureClassToShapefile_conversion";

        public object ParameterInfo => new[] { Input_Features, Output_Folder, Derived_Output };

        void IGPToolRunner.Run(GeoProcessorResult result)
        {
            result.AddInput(Input_Features);
            Derived_Output = Output_Folder;
            result.AddOutput(Derived_Output);
            var folder = GPTools.Text(Output_Folder);
            if (!Directory.Exists(folder))
                throw new DirectoryNotFoundException("Output folder not found: " + folder);
            foreach (var input in GPTools.Text(Input_Features).Split(';'))
            {
                foreach (var featureClass in GPTools.FeatureClasses(input.Trim().Trim('\'', '"')))
                    GPTools.Copy(featureClass, Path.Combine(folder, GPTools.FileName(featureClass.BasePath)));
            }
        }
    }
}
