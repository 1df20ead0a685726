/*
 * Unit tests for separate pieces of the add-in: user settings kept in a file in the app-data
 * folder, telling the label engine from a map's annotation engine id, a semaphore whose waits
 * complete in the order they were made, turning layer names into database names, listing feature
 * layers found under group layers, and a layer view model that resets itself when its chosen layer
 * is cleared. Each test builds its own objects. The settings test and the layer-list test also
 * touch shared state: the real settings file and the registered services.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ESRI.ArcGIS.Carto;
using GalriTia;
using GalriTia.Model;
using GalriTia.Utility;
using GalriTia.ViewModel;
using Utilities;
using Xunit;

public class GalriTiaTests
{
    [Fact]
    public void UserDataServiceReadsDefaultsWithoutAFileAndReadsBackWhatItWrote()
    {
        var file = Path.Combine(new ApplicationInfo().GetJallenexAppDataPath(), "UserData.xml");
        // The user's real settings file is kept as bytes so the finally block can restore it
        // exactly, or delete the test's file when none existed before.
        var saved = File.Exists(file) ? File.ReadAllBytes(file) : null;
        try
        {
            // Deleting first forces Read down its no-file path, which must give a null name and
            // false flags.
            File.Delete(file);
            var service = new UserDataService();
            var defaults = service.Read();
            Assert.Null(defaults.UserName);
            Assert.False(defaults.SuppressEulaScreen);

            // The password holds <, & and >, so the test checks that characters special in XML
            // survive a write and a read.
            service.Write(new UserData { UserName = "ann", Password = "p<&>w", SuppressWelcomeScreen = true, SuppressEulaScreen = true });
            // A fresh service does the read, so the values must come from the file and not from
            // state kept by the first service.
            var read = new UserDataService().Read();
            Assert.Equal(new object[] { "ann", "p<&>w", true, true }, new object[] { read.UserName, read.Password, read.SuppressWelcomeScreen, read.SuppressEulaScreen });
        }
        finally
        {
            if (saved != null) File.WriteAllBytes(file, saved); else File.Delete(file);
        }
    }

    [Theory]
    [InlineData("{01004145-0D1C-11D2-A26F-080009B6F22B}", LabelEngine.Standard)]
    [InlineData("{20664808-0d1c-11d2-a26f-080009b6f22b}", LabelEngine.Maplex)]
    [InlineData("{00000000-0000-0000-0000-000000000000}", LabelEngine.Unknown)]
    public void AnalyzeMapTellsTheLabelEngineFromItsId(string id, LabelEngine engine)
    {
        // Only the annotation engine id changes between cases. The second id is lower-case, so the
        // test requires the lookup to ignore letter case.
        var map = new MapClass { AnnotationEngine = new AnnotateMapClass(id) };
        Assert.Equal(engine, new AnalyzeMap(map).LabelEngine);
    }

    [Fact]
    public void AsyncSemaphoreHandsPermitsToWaitersInTurn()
    {
        // With one permit the first wait completes at once, and the second and third queue behind
        // it.
        var semaphore = new AsyncSemaphore(1);
        Assert.True(semaphore.WaitAsync().IsCompleted);
        var second = semaphore.WaitAsync();
        var third = semaphore.WaitAsync();
        Assert.False(second.IsCompleted);

        // A Release hands its permit to the oldest waiter, so only the second wait completes and
        // the third stays pending.
        semaphore.Release();
        Assert.True(second.IsCompleted);
        Assert.False(third.IsCompleted);

        semaphore.Release();
        Assert.True(third.IsCompleted);
        // The third Release finds no waiter, so the permit goes back to the count: the next wait
        // completes and the one after it blocks again.
        semaphore.Release();
        Assert.True(semaphore.WaitAsync().IsCompleted);
        Assert.False(semaphore.WaitAsync().IsCompleted);
    }

    [Theory]
    [InlineData("Parcels  2015__Road-Map", "parcels_2015_road_map")]
    public void LayerNameFixerUpperMakesDatabaseNames(string displayName, string databaseName)
    {
        // Runs of spaces, underscores and hyphens each become one underscore and letters are
        // lower-cased, so 'Parcels  2015__Road-Map' becomes 'parcels_2015_road_map'.
        Assert.Equal(databaseName, LayerNameFixerUpper.DisplayNameToJallenexDatabaseName(displayName));
    }

    [Fact]
    public void LayerListWalksGroupsAndListsFeatureLayersOnly()
    {
        TestServices.Register();

        var inner = new GroupLayerClass { Name = "Inner" };
        inner.Add(new FeatureLayerClass { Name = "Hidden", Visible = false });
        var outer = new GroupLayerClass { Name = "Outer" };
        outer.Add(new FeatureLayerClass { Name = "Sde", DataSourceType = "SDC Feature Class" });
        outer.Add(new OtherLayer { Name = "Image" });
        outer.Add(inner);

        var list = new List<AnalyzeLayers.LayerObject>();
        // The outer group holds a feature layer, a non-feature layer and a nested group. The
        // expected list keeps the two feature layers in walk order and drops the other layer and
        // both groups. It marks the SDC-sourced layer as visible but unsupported, and the hidden
        // layer as supported but not visible.
        new AnalyzeLayers().TestAndAddToList(outer, list);

        Assert.Equal(new[] { "Sde:True:False", "Hidden:False:True" }, list.Select(l => l.LayerName + ":" + l.IsVisible + ":" + l.IsSupported));
    }

    [Fact]
    public void ClearingTheChosenMapLayerClearsTheLayersClientDisplayName()
    {
        var viewModel = new JallenexLayerViewModel(new JallenexLayer());
        viewModel.SelectedEsriLayer = new EsriLayer(new NoTransformations()) { LayerName = "Parcels" };
        // Choosing a layer with no transformations shows Default and copies the layer name into
        // the model's client display name.
        Assert.Equal(new object[] { "Default", "Parcels" }, new object[] { viewModel.SelectedGeoTransformation, viewModel.Model.ClientDisplayName });

        // Setting null clears both values: the transformation becomes the empty string, not null,
        // while the client display name becomes null.
        viewModel.SelectedEsriLayer = null;
        Assert.Equal(new object[] { "", null }, new object[] { viewModel.SelectedGeoTransformation, viewModel.Model.ClientDisplayName });
    }

    /// <summary>
    /// Reports no geographic transformations for any layer, which the view model shows as Default.
    /// </summary>
    private class NoTransformations : IAnalyzeLayers
    {
        public ICollection<string> GetGeoTransformations(string layerName) { return new List<string>(); }
    }

    /// <summary>
    /// Implements ILayer without being a feature layer, so the walk must skip it.
    /// </summary>
    private class OtherLayer : ILayer
    {
        public string Name { get; set; }
        public bool Visible { get; set; }
    }
}
