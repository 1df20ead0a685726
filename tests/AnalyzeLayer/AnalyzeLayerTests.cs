/*
 * Each test builds a renderer from symbol classes and checks what AnalyzeLayer writes for it. Run
 * puts a feature layer named parcels with that renderer into a fresh HostApplication map and
 * packages it into the temporary folder with the PackageLayer geoprocessing tool. It then creates
 * the layer's folder and calls Analyze, whose result code Run returns. Successful cases load the
 * style.sld from that folder and read it through Css and Filter. Failure cases check the result
 * code and the errors captured by RecordingLogger. xUnit builds a new instance for every test, so
 * each test gets its own folder from the constructor, which Dispose deletes again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.DataManagementTools;
using ESRI.ArcGIS.Display;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.Geoprocessor;
using stdole;
using Utilities;
using Xunit;

/// <summary>
/// AnalyzeLayer.Analyze on packages written by the PackageLayer tool, reading the style.sld it writes.
/// </summary>
public class AnalyzeLayerTests : IDisposable
{
    private const string LayerName = "parcels";
    /// <summary>
    /// These namespaces qualify the SLD elements, the OGC filter elements and the xlink href
    /// attribute that points a graphic at its image file.
    /// </summary>
    private static readonly XNamespace Sld = "http://www.opengis.net/sld";
    private static readonly XNamespace Ogc = "http://www.opengis.net/ogc";
    private static readonly XNamespace Xlink = "http://www.w3.org/1999/xlink";

    /// <summary>
    /// A new GUID per instance keeps tests apart: the package goes to _tempDir/parcels.lpk and the
    /// style and images to _tempDir/parcels.
    /// </summary>
    private readonly string _tempDir = Path.Combine(Path.GetTempPath(), "analyze_" + Guid.NewGuid().ToString("N"));
    private readonly RecordingLogger _logger = new RecordingLogger();

    public AnalyzeLayerTests()
    {
        Directory.CreateDirectory(_tempDir);
    }

    public void Dispose()
    {
        // Recursive, because the folder holds the package, the layer folder and any images written
        // into it.
        Directory.Delete(_tempDir, true);
    }

    [Fact]
    public void SimpleRendererWritesFillAndOutlineColours()
    {
        // Colours come out as #RRGGBB with two hex digits per channel, so (255, 8, 0) gives
        // #FF0800 and (0, 0, 128) gives #000080, and width 2 gives "2".
        var outline = new SimpleLineSymbolClass { Color = Rgb(0, 0, 128), Width = 2 };
        var sld = Analyze(new SimpleRendererClass { Symbol = new SimpleFillSymbolClass { Color = Rgb(255, 8, 0), Outline = outline }, Label = "Parcels" });

        Assert.Equal(LayerName, sld.Element(Sld + "NamedLayer").Element(Sld + "Name").Value);
        var rule = sld.Descendants(Sld + "Rule").Single();
        Assert.Equal("Parcels", rule.Element(Sld + "Title").Value);
        Assert.Null(rule.Element(Ogc + "Filter"));
        var polygon = rule.Element(Sld + "PolygonSymbolizer");
        Assert.Equal("#FF0800", Css(polygon.Element(Sld + "Fill"), "fill"));
        Assert.Equal("#000080", Css(polygon.Element(Sld + "Stroke"), "stroke"));
        Assert.Equal("2", Css(polygon.Element(Sld + "Stroke"), "stroke-width"));
    }

    [Fact]
    public void UniqueValuesGiveOneFilteredRulePerValueAndTheDefaultRule()
    {
        // The default symbol is used only because UseDefaultSymbol is true; it gives a last rule
        // titled "<all other values>" with an ElseFilter instead of a filter.
        var renderer = new UniqueValueRendererClass { FieldCount = 1, UseDefaultSymbol = true, DefaultSymbol = new SimpleLineSymbolClass() };
        renderer.set_Field(0, "ZONE");
        renderer.AddValue("A", null, new SimpleLineSymbolClass { Color = Rgb(255, 0, 0) });
        renderer.set_Label("A", "Zone A");
        renderer.AddValue("B", null, new SimpleLineSymbolClass { Color = Rgb(0, 255, 0) });
        renderer.set_Label("B", "Zone B");

        var rules = Analyze(renderer).Descendants(Sld + "Rule").ToList();

        Assert.Equal(new[] { "Zone A", "Zone B", "<all other values>" }, rules.Select(x => x.Element(Sld + "Title").Value));
        // Filter returns the property and the literal joined by a space, so "ZONE A" means
        // PropertyName ZONE compared with Literal A.
        Assert.Equal(new[] { "ZONE A", "ZONE B" }, rules.Take(2).Select(x => Filter(x, "PropertyIsEqualTo")));
        Assert.Equal("#00FF00", Css(rules[1].Element(Sld + "LineSymbolizer").Element(Sld + "Stroke"), "stroke"));
        Assert.NotNull(rules[2].Element(Sld + "ElseFilter"));
    }

    [Fact]
    public void ClassBreaksGiveRangesFromTheMinimumAndEachBreakBefore()
    {
        // With a minimum of 0.5 and breaks 10 and 20, the first class includes its lower bound
        // (0.5 to 10), and the second starts strictly above the previous break (over 10 up to 20).
        var renderer = new ClassBreaksRendererClass { Field = "AREA", MinimumBreak = 0.5, BreakCount = 2 };
        for (var i = 0; i < 2; i++)
        {
            renderer.set_Break(i, (i + 1) * 10);
            renderer.set_Label(i, "Class " + i);
            renderer.set_Symbol(i, new SimpleMarkerSymbolClass { Style = esriSimpleMarkerStyle.esriSMSSquare, Size = 6 });
        }

        var rules = Analyze(renderer).Descendants(Sld + "Rule").ToList();

        Assert.Equal("AREA 0.5 AREA 10", Filter(rules[0], "PropertyIsGreaterThanOrEqualTo") + " " + Filter(rules[0], "PropertyIsLessThanOrEqualTo"));
        Assert.Equal("AREA 10 AREA 20", Filter(rules[1], "PropertyIsGreaterThan") + " " + Filter(rules[1], "PropertyIsLessThanOrEqualTo"));
        Assert.Equal("square", rules[1].Descendants(Sld + "WellKnownName").Single().Value);
    }

    [Fact]
    public void CharacterMarkerGivesAnImageBesideTheStyle()
    {
        // CharacterIndex takes the character code of 'A', 65. The check below only needs a PNG
        // written into the layer folder and referenced by a relative href.
        var marker = new CharacterMarkerSymbolClass { Font = new StdFontClass { Name = "DejaVu Sans" }, CharacterIndex = 'A', Size = 20, Color = Rgb(0, 0, 255) };

        var graphic = Analyze(new SimpleRendererClass { Symbol = marker }).Descendants(Sld + "ExternalGraphic").Single();

        var image = graphic.Element(Sld + "OnlineResource").Attribute(Xlink + "href").Value;
        Assert.EndsWith(".png", image);
        Assert.True(File.Exists(Path.Combine(_tempDir, LayerName, image)));
        Assert.Equal("image/png", graphic.Element(Sld + "Format").Value);
    }

    [Fact]
    public void PictureMarkerClearsItsTransparencyColour()
    {
        // A 2 by 1 image: the first pixel equals the transparency colour, so it should come out
        // with alpha 0, while the blue second pixel must stay unchanged.
        var bitmap = new Bitmap(2, 1);
        bitmap.SetPixel(0, 0, Color.FromArgb(200, 10, 30));
        bitmap.SetPixel(1, 0, Color.Blue);
        var marker = new PictureMarkerSymbolClass { Picture = new StdPictureClass(bitmap), Size = 8, BitmapTransparencyColor = Rgb(200, 10, 30) };

        var image = Analyze(new SimpleRendererClass { Symbol = marker }).Descendants(Sld + "OnlineResource").Single().Attribute(Xlink + "href").Value;

        using (var png = new Bitmap(Path.Combine(_tempDir, LayerName, image)))
        {
            Assert.Equal(0, png.GetPixel(0, 0).A);
            Assert.Equal(Color.Blue.ToArgb(), png.GetPixel(1, 0).ToArgb());
        }
    }

    [Fact]
    public void PictureFillWithoutTransparencyColourKeepsItsPixels()
    {
        var bitmap = new Bitmap(1, 1);
        bitmap.SetPixel(0, 0, Color.FromArgb(200, 10, 30));
        // No BitmapTransparencyColor is set, so no pixel is cleared; the white background colour
        // must not alter the one pixel either.
        var fill = new PictureFillSymbolClass { Picture = new StdPictureClass(bitmap), BackgroundColor = Rgb(255, 255, 255) };

        var image = Analyze(new SimpleRendererClass { Symbol = fill }).Descendants(Sld + "OnlineResource").Single().Attribute(Xlink + "href").Value;

        using (var png = new Bitmap(Path.Combine(_tempDir, LayerName, image)))
        {
            Assert.Equal(Color.FromArgb(200, 10, 30).ToArgb(), png.GetPixel(0, 0).ToArgb());
        }
    }

    [Fact]
    public void SymbolWithoutSldFormFailsWithoutStyle()
    {
        var hatch = new SimpleFillSymbolClass { Style = esriSimpleFillStyle.esriSFSCross };

        // Run is used directly rather than Analyze because this case must return -1. The error
        // names the unsupported style, and no style.sld may be left behind.
        Assert.Equal(-1, Run(new SimpleRendererClass { Symbol = hatch }));
        Assert.Contains(_logger.Errors, x => x.Contains("esriSFSCross"));
        Assert.False(File.Exists(Path.Combine(_tempDir, LayerName, "style.sld")));
    }

    [Fact]
    public void MissingPackageFailsAndLogsItsPath()
    {
        // No package is made here, and the logged path joins the folder and the name with a
        // backslash, so this assertion holds only for Windows-style paths.
        Assert.Equal(-1, new AnalyzeLayer.AnalyzeLayer(_logger, _tempDir).Analyze("missing"));
        Assert.Contains(_logger.Errors, x => x.Contains(_tempDir + "\\missing.lpk"));
    }

    private XElement Analyze(IFeatureRenderer renderer)
    {
        // Asserting success first means a failing analysis reports its result code rather than a
        // missing-file error from Load.
        Assert.Equal(0, Run(renderer));
        return XDocument.Load(Path.Combine(_tempDir, LayerName, "style.sld")).Root;
    }

    /// <summary>
    /// Packages a layer with the renderer as the add-in does, makes the layer's folder as its
    /// projecting step does, and analyzes the package.
    /// </summary>
    private int Run(IFeatureRenderer renderer)
    {
        // PackageLayer finds the layer through HostApplication.Current, so the test swaps in a new
        // host holding only this layer. The previous host is restored before asserting, so a
        // failed package does not leave the swapped host in place.
        var previous = HostApplication.Current;
        HostApplication.Current = new HostApplication();
        HostApplication.Current.Document.FocusMap.AddLayer(new FeatureLayerClass { Name = LayerName, LayerDescription = "Parcels", Renderer = renderer });
        var result = new Geoprocessor().Execute(new PackageLayer(LayerName, Path.Combine(_tempDir, LayerName + ".lpk")), null);
        HostApplication.Current = previous;
        // The messages of severity 2 become the assertion text, so a failed package shows the
        // tool's errors.
        Assert.True(result.Status == esriJobStatus.esriJobSucceeded, result.GetMessages(2));

        // The style and its images are written into this folder, as the image tests read them from
        // there, so it must exist before Analyze runs.
        Directory.CreateDirectory(Path.Combine(_tempDir, LayerName));
        return new AnalyzeLayer.AnalyzeLayer(_logger, _tempDir).Analyze(LayerName);
    }

    private static IRgbColor Rgb(int red, int green, int blue)
    {
        // Transparency keeps its initial 255, which is opaque.
        return new RgbColorClass { Red = red, Green = green, Blue = blue };
    }

    private static string Css(XElement element, string name)
    {
        // Single throws when the parameter is missing or repeated, so each lookup also checks that
        // exactly one CssParameter has that name.
        return element.Elements(Sld + "CssParameter").Single(x => x.Attribute("name").Value == name).Value;
    }

    /// <summary>
    /// The property and literal of the rule's one comparison of that kind.
    /// </summary>
    private static string Filter(XElement rule, string comparison)
    {
        // Descendants finds the comparison even when it is nested, for example inside the And of a
        // class-break range. Single fails if the rule has none or several of that kind.
        var element = rule.Element(Ogc + "Filter").Descendants(Ogc + comparison).Single();
        return element.Element(Ogc + "PropertyName").Value + " " + element.Element(Ogc + "Literal").Value;
    }

    private class RecordingLogger : ILogger
    {
        /// <summary>
        /// Only errors are kept, for the failure tests to search; every other level is discarded.
        /// </summary>
        public readonly List<string> Errors = new List<string>();

        /// <summary>
        /// The exception's message is appended so a test can match text from either part.
        /// </summary>
        public void Error(string message, Exception exception) { Errors.Add(message + " " + exception.Message); }
        public void Error(string message) { Errors.Add(message); }
        /// <summary>
        /// Arguments are formatted in before storing, so assertions match the finished message.
        /// </summary>
        public void Error(string message, params object[] args) { Errors.Add(string.Format(message, args)); }
        public void Trace(string message) { }
        public void Trace(string message, params object[] args) { }
        public void Trace(string message, Exception exception) { }
        public void Debug(string message) { }
        public void Debug(string message, params object[] args) { }
        public void Debug(string message, Exception exception) { }
        public void Info(string message) { }
        public void Info(string message, params object[] args) { }
        public void Info(string message, Exception exception) { }
        public void Warn(string message) { }
        public void Warn(string message, params object[] args) { }
        public void Warn(string message, Exception exception) { }
        public void Fatal(string message) { }
        public void Fatal(string message, params object[] args) { }
        public void Fatal(string message, Exception exception) { }
    }
}
