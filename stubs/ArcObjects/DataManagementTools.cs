// A stand-in for ArcMap and its ArcObjects libraries: the data management tools the add-in runs
// (ESRI.ArcGIS.DataManagementTools). Plain versions: they save and package layers, copy
// shapefiles and unpack packages, with no reprojection or geometry work.
using System;
using System.IO;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Geoprocessor;

namespace ESRI.ArcGIS.DataManagementTools
{
    /// <summary>
    /// Saves a layer (by name in the current document, or a layer file) to a layer file (.lyr).
    /// </summary>
    public class SaveToLayerFile : IGPProcess, IGPToolRunner
    {
        public SaveToLayerFile(object in_layer, object out_layer)
        {
            this.in_layer = in_layer;
            this.out_layer = out_layer;
        }

        public object in_layer { get; set; }
        public object out_layer { get; set; }

        public string ToolName => "SaveToLayerFile_management";

        public object ParameterInfo => new[] { in_layer, out_layer };

        void IGPToolRunner.Run(GeoProcessorResult result)
        {
            result.AddInput(in_layer);
            result.AddOutput(out_layer);
            var path = GPTools.Text(out_layer);
            GPTools.RequireFolder(path);
            LayerFileClass.Write(GPTools.Layer(in_layer), path);
        }
    }

    /// <summary>
    /// Packages a layer (a layer file, or by name) with its data into a layer package (.lpk). The
    /// layer must have a description. The options are taken as given and change nothing.
    /// </summary>
    public class PackageLayer : IGPProcess, IGPToolRunner
    {
        public PackageLayer(object in_layer, object output_file)
        {
            this.in_layer = in_layer;
            this.output_file = output_file;
        }

        public object in_layer { get; set; }
        public object output_file { get; set; }
        public object convert_data { get; set; }
        public object convert_arcsde_data { get; set; }
        public object extent { get; set; }
        public object apply_extent_to_arcsde { get; set; }
        public object schema_only { get; set; }
        public object version { get; set; }

        public string ToolName => "PackageLayer_management";

        public object ParameterInfo => new[] { in_layer, output_file, convert_data, convert_arcsde_data, extent, apply_extent_to_arcsde, schema_only, version };

        void IGPToolRunner.Run(GeoProcessorResult result)
        {
            foreach (var input in new[] { in_layer, convert_data, convert_arcsde_data, extent, apply_extent_to_arcsde, schema_only, version })
                result.AddInput(input);
            result.AddOutput(output_file);
            var path = GPTools.Text(output_file);
            if (!path.EndsWith(".lpk", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Output file is not a layer package (.lpk): " + path);
            GPTools.RequireFolder(path);
            var layer = GPTools.Layer(in_layer);
            var properties = layer as ILayerGeneralProperties;
            if (properties == null || string.IsNullOrEmpty(properties.LayerDescription))
                throw new InvalidOperationException("Layer " + layer.Name + " has no description");
            var fileName = GPTools.FileName(path);
            LayerFileClass.Pack(layer, fileName.Substring(0, fileName.Length - 4), path);
        }
    }

    /// <summary>
    /// Writes the shapefile of a layer (by name) or of a .shp to the output .shp with a .prj holding
    /// the output coordinate system: a plain copy of the .shp, .shx and .dbf.
    /// </summary>
    public class Project : IGPProcess, IGPToolRunner
    {
        public Project(object in_dataset, object out_dataset, object out_coor_system)
        {
            this.in_dataset = in_dataset;
            this.out_dataset = out_dataset;
            this.out_coor_system = out_coor_system;
        }

        public object in_dataset { get; set; }
        public object out_dataset { get; set; }
        public object out_coor_system { get; set; }
        public object transform_method { get; set; }

        public string ToolName => "Project_management";

        public object ParameterInfo => new[] { in_dataset, out_dataset, out_coor_system, transform_method };

        void IGPToolRunner.Run(GeoProcessorResult result)
        {
            result.AddInput(in_dataset);
            result.AddInput(out_coor_system);
            result.AddInput(transform_method);
            result.AddOutput(out_dataset);
            var path = GPTools.Text(out_dataset);
            var coordinateSystem = GPTools.Text(out_coor_system);
            if (!path.EndsWith(".shp", StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Output dataset is not a shapefile (.shp): " + path);
            if (coordinateSystem.Length == 0)
                throw new ArgumentException("No output coordinate system");
            GPTools.RequireFolder(path);
            var featureClass = GPTools.FeatureClass(in_dataset);
            var basePath = path.Substring(0, path.Length - 4);
            GPTools.Copy(featureClass, basePath, ".shp", ".shx", ".dbf");
            File.WriteAllText(basePath + ".prj", coordinateSystem);
        }
    }

    /// <summary>
    /// Checks that the features (a .shp, or a layer by name) exist; there is no geometry to repair.
    /// </summary>
    public class RepairGeometry : IGPProcess, IGPToolRunner
    {
        public RepairGeometry(object in_features) => this.in_features = in_features;

        public object in_features { get; set; }
        public object delete_null { get; set; }
        public object out_feature_class { get; set; }

        public string ToolName => "RepairGeometry_management";

        public object ParameterInfo => new[] { in_features, delete_null, out_feature_class };

        void IGPToolRunner.Run(GeoProcessorResult result)
        {
            result.AddInput(in_features);
            result.AddInput(delete_null);
            out_feature_class = in_features;
            result.AddOutput(out_feature_class);
            GPTools.FeatureClass(in_features);
        }
    }

    /// <summary>
    /// Unpacks a package into the output folder.
    /// </summary>
    public class ExtractPackage : IGPProcess, IGPToolRunner
    {
        public ExtractPackage(object in_package, object output_folder)
        {
            this.in_package = in_package;
            this.output_folder = output_folder;
        }

        public object in_package { get; set; }
        public object output_folder { get; set; }

        public string ToolName => "ExtractPackage_management";

        public object ParameterInfo => new[] { in_package, output_folder };

        void IGPToolRunner.Run(GeoProcessorResult result)
        {
            result.AddInput(in_package);
            result.AddOutput(output_folder);
            var package = GPTools.Text(in_package);
            if (!File.Exists(package))
                throw new FileNotFoundException("Package not found: " + package, package);
            LayerFileClass.Unpack(package, GPTools.Text(output_folder));
        }
    }
}
