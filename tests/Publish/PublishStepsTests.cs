/*
 * Integration tests for the publish steps that turn a map layer into an uploadable zip. The steps
 * create a layer file, package it, project the data into a WGS 84 shapefile, repair its geometry,
 * write a style with AnalyzeLayer and zip the result with Zipper. Each test instance loads the
 * add-in entry point against a HostApplication whose document holds one feature layer over the
 * test shapefile. It also gets its own temp directory from the registered DirectoryManager, which
 * Dispose deletes. Geoprocessing steps report through events, so Run subscribes, starts the step
 * and waits for the one result.
 */
using System;
using System.IO;
using System.Linq;
using CommonServiceLocator;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geodatabase;
using ESRI.ArcGIS.Geoprocessor;
using GalriTia.Design;
using GalriTia.Internal;
using GalriTia.Publish;
using GalriTia.Utility;
using Utilities;
using Xunit;

/// <summary>
/// The publish steps, each through the calls Publisher makes, on a stand-in ArcMap handed to the
/// add-in's start-up object, whose map holds a layer over tests/Data/parcels.shp.
/// </summary>
public class PublishStepsTests : IDisposable
{
    /// <summary>
    /// The space and capitals make the derived database name differ from the display name.
    /// </summary>
    private const string DisplayName = "Parcels 2015";
    /// <summary>
    /// WKT for the WGS 84 geographic coordinate system. The projected shapefile's .prj must match
    /// it character for character.
    /// </summary>
    private const string Wgs84 = "GEOGCS['GCS_WGS_1984',DATUM['D_WGS_1984',SPHEROID['WGS_1984',6378137.0,298.257223563]],PRIMEM['Greenwich',0.0],UNIT['Degree',0.0174532925199433],METADATA['World',-180.0,-90.0,180.0,90.0,0.0,0.0174532925199433,0.0,1262]]";
    /// <summary>
    /// Static, so all tests share one host object, and each constructor replaces its Document.
    /// </summary>
    private static readonly HostApplication App = new HostApplication();

    /// <summary>
    /// The database form of DisplayName, used to name every folder and file the steps write.
    /// </summary>
    private readonly string _name = LayerNameFixerUpper.DisplayNameToJallenexDatabaseName(DisplayName);
    private readonly string _tempDir;
    private readonly FeatureLayerClass _layer;

    public PublishStepsTests()
    {
        TestServices.Register();
        _tempDir = ServiceLocator.Current.GetInstance<DirectoryManager>().GetTempDir();

        var shapefile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "parcels.shp");
        var symbol = new SimpleFillSymbolClass { Color = new RgbColorClass { Red = 200 } };
        // The layer carries the display name, which is the name the steps use to look it up in the
        // focus map.
        _layer = new FeatureLayerClass { Name = DisplayName, FeatureClass = new ShapefileFeatureClass(shapefile), Renderer = new SimpleRendererClass { Symbol = symbol, Label = "Parcels" } };
        App.Document = new MxDocumentClass();
        App.Document.FocusMap.AddLayer(_layer);
        AddInEntryPoint.Load(new AddInStartupObject(), App);
    }

    public void Dispose()
    {
        Directory.Delete(_tempDir, true);
    }

    [Fact]
    public void StepsTurnTheMapLayerIntoAZipOfItsStyleAndShapefile()
    {
        var folder = _tempDir + "\\" + _name;
        var creator = new LayerFileCreator(_tempDir);
        // The creator writes folder + .lyr and, as the next assertion requires, sets the layer's
        // description to its display name.
        var created = Run(h => creator.CreateLayerFileExecuted += h, () => creator.CreateLayerFileAsync(DisplayName, _name, folder));
        Assert.Equal(folder + ".lyr", Succeeded(created).GetOutput(0).GetAsText());
        Assert.Equal(DisplayName, _layer.LayerDescription);

        var packager = new LayerPackager();
        // The packaging options go through as the tool's string parameters, and only success is
        // checked.
        Succeeded(Run(h => packager.PackageLayerExecuted += h, () => packager.PackageLayerAsync(folder + ".lyr", folder + ".lpk", "PRESERVE", "CONVERT_ARCSDE", "#", "ALL", "ALL", "CURRENT")));

        var shapeDir = folder + "\\shapeData";
        // shapeData is created first because the projector writes the shapefile into it.
        Directory.CreateDirectory(shapeDir);
        var shapefile = shapeDir + "\\" + _name + ".shp";
        var projector = new Projector();
        Succeeded(Run(h => projector.ProjectExecuted += h, () => projector.ProjectAsync(DisplayName, shapefile, Wgs84, null)));
        Assert.Equal(Wgs84, File.ReadAllText(shapeDir + "\\" + _name + ".prj"));

        var repairer = new GeometryRepairer();
        Succeeded(Run(h => repairer.RepairGeometryExecuted += h, () => repairer.RepairGeometryAsync(shapefile, "DELETE_NULL")));

        // Analyze must return 0 here and write style.sld into the layer folder.
        Assert.Equal(0, new AnalyzeLayer.AnalyzeLayer(new DesignLogger(), _tempDir).Analyze(_name));
        Assert.True(File.Exists(folder + "\\style.sld"));

        // Zip returns a size, which is checked below against the zip file's length.
        var size = new Zipper(_tempDir).Zip(_name, folder, true, true, folder);
        using (var zip = Ionic.Zip.ZipFile.Read(folder + ".Zip"))
        {
            var parts = new[] { ".dbf", ".prj", ".shp", ".shx" }.Select(x => "vector_data/" + _name + x);
            // Entries are sorted ordinally so the expected order is fixed: the style under
            // symbology/, then the four shapefile parts under vector_data/.
            Assert.Equal(new[] { "symbology/style.sld" }.Concat(parts), zip.EntryFileNames.OrderBy(x => x, StringComparer.Ordinal));
        }
        Assert.Equal(new FileInfo(folder + ".Zip").Length, size);
    }

    [Fact]
    public void UnknownLayerNameThrowsBeforeAnyFileIsWritten()
    {
        // The map holds no layer named Roads, so the creator throws before returning and the temp
        // directory stays empty.
        Assert.ThrowsAny<Exception>(() => new LayerFileCreator(_tempDir).CreateLayerFileAsync("Roads", _name, _tempDir + "\\" + _name));
        Assert.Empty(Directory.GetFileSystemEntries(_tempDir));
    }

    [Fact]
    public void RepairingAMissingShapefileFailsWithTheToolsErrorOnEachRun()
    {
        var repairer = new GeometryRepairer();
        // One repairer runs twice on two absent paths, and each run must report its own error
        // naming its own path.
        foreach (var missing in new[] { _tempDir + "\\" + _name + ".shp", _tempDir + "\\other.shp" })
        {
            var result = Run(h => repairer.RepairGeometryExecuted += h, () => repairer.RepairGeometryAsync(missing, "DELETE_NULL")).GPResult;
            Assert.Equal(esriJobStatus.esriJobFailed, result.Status);
            Assert.Contains(missing, Errors(result).First());
        }
    }

    [Fact]
    public void ToolThatFailsToLaunchGivesAFailedResultThroughTheEvent()
    {
        var geoprocess = new Geoprocess();
        // The host can't launch the named tool. The failure arrives as a failed result through the
        // event, not as an exception.
        var result = Run(h => geoprocess.GeoprocessExecuted += h, () => geoprocess.ExecuteAsync(new UnknownTool())).GPResult;
        Assert.Equal(esriJobStatus.esriJobFailed, result.Status);
        Assert.Equal(new[] { "Error launching tool: Dissolve_management" }, Errors(result));
    }

    [Fact]
    public void ZipperWithoutAllFourShapefilePartsThrowsAndWritesNoZip()
    {
        var shapeDir = Directory.CreateDirectory(_tempDir + "\\" + _name + "\\shapeData").FullName;
        // Only three of the four parts are written, leaving out .prj.
        foreach (var part in new[] { ".shp", ".shx", ".dbf" })
            File.WriteAllText(shapeDir + "\\" + _name + part, "x");

        // Zip must throw before writing, so no .Zip file appears.
        var error = Assert.Throws<Exception>(() => new Zipper(_tempDir).Zip(_name, _tempDir + "\\" + _name, true, false, _tempDir + "\\" + _name));
        Assert.Equal("Missing shape files", error.Message);
        Assert.False(File.Exists(_tempDir + "\\" + _name + ".Zip"));
    }

    [Fact]
    public void OneZipperZipsEachLayersOwnShapefiles()
    {
        // One Zipper serves both layers, and each zip must hold only entries for its own layer
        // name.
        var zipper = new Zipper(_tempDir);
        foreach (var layer in new[] { "first", "second" })
        {
            var shapeDir = Directory.CreateDirectory(_tempDir + "\\" + layer + "\\shapeData").FullName;
            foreach (var part in new[] { ".dbf", ".prj", ".shp", ".shx" })
                File.WriteAllText(shapeDir + "\\" + layer + part, "x");

            zipper.Zip(layer, _tempDir + "\\" + layer, true, false, _tempDir + "\\" + layer);
            using (var zip = Ionic.Zip.ZipFile.Read(_tempDir + "\\" + layer + ".Zip"))
                Assert.All(zip.EntryFileNames, x => Assert.StartsWith("vector_data/" + layer + ".", x));
        }
    }

    /// <summary>
    /// Subscribes, starts the step and waits for its one event, which may come from a worker thread.
    /// </summary>
    private static GeoprocessExecutedEventArgs Run(Action<EventHandler<GeoprocessExecutedEventArgs>> subscribe, Action start)
    {
        // Subscribing before start() means an event raised during start is still caught.
        // TrySetResult ignores any later raise.
        return TestServices.Await<GeoprocessExecutedEventArgs>(done =>
        {
            subscribe((sender, e) => done.TrySetResult(e));
            start();
        });
    }

    private static ESRI.ArcGIS.Geoprocessing.IGeoProcessorResult Succeeded(GeoprocessExecutedEventArgs e)
    {
        // When the step failed, the assertion message lists the tool's error descriptions.
        Assert.True(e.GPResult.Status == esriJobStatus.esriJobSucceeded, string.Join("; ", Errors(e.GPResult)));
        return e.GPResult;
    }

    private static string[] Errors(ESRI.ArcGIS.Geoprocessing.IGeoProcessorResult result)
    {
        var messages = result.GetResultMessages();
        // Reads every result message by index and keeps the descriptions of those that are errors.
        return Enumerable.Range(0, messages.Count).Select(messages.GetMessage).Where(x => x.IsError()).Select(x => x.Description).ToArray();
    }

    /// <summary>
    /// A tool that the host does not have, so it can't be launched.
    /// </summary>
    private class UnknownTool : IGPProcess
    {
        public string ToolName => "Dissolve_management";
        public object ParameterInfo => new object[] { "parcels", "dissolved" };
    }
}
