/*
 * Turns a feature layer's renderer into a Symbology: one SymbologyRule per drawn class, each with
 * a Symbolizer built from that class's symbol. AnalyzeALayer picks the simple, unique-value or
 * class-breaks branch, and every branch goes through AddRule, which calls GetSymbolizer.
 * GetSymbolizer dispatches by symbol kind to GetFill, GetStroke or GetPointSymbolizer, and all of
 * them read colours through GetColor. Image-based symbols are handed to the shared CreateImage
 * with the target folder, and only the file name of the path it returns is kept. Any renderer,
 * symbol or style with no SLD counterpart stops the whole layer with a NotSupportedException.
 */
using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Display;
using Utilities;

namespace AnalyzeLayer
{
    /// <summary>
    /// Reads the symbology of a feature layer: its renderer's rules, their symbols and colours,
    /// and the images of image-based symbols.
    /// </summary>
    public class AnalyzeMap
    {
        /// <summary>
        /// Receives one trace line per layer giving the number of rules read.
        /// </summary>
        private readonly ILogger _logger;
        /// <summary>
        /// Used only by GetColor, to build the RGB colour object whose channels it reads.
        /// </summary>
        private readonly IArcObjectFactory _arcObjectFactory;
        /// <summary>
        /// One image writer serves every layer this instance reads; each call passes it the folder
        /// to write into.
        /// </summary>
        private readonly CreateImage _createImage;

        public AnalyzeMap(ILogger logger, IArcObjectFactory arcObjectFactory)
        {
            _logger = logger;
            _arcObjectFactory = arcObjectFactory;
            _createImage = new CreateImage();
        }

        /// <summary>
        /// Returns the layer's symbology. Images are written into tempDir\layerName, which must
        /// already exist. A layer, renderer or symbol that has no SLD form throws
        /// NotSupportedException.
        /// </summary>
        public Symbology AnalyzeALayer(ILayer layer, string layerName, string tempDir)
        {
            // With tempDir C:\t and layer roads, images go under C:\t\roads.
            var folder = tempDir + "\\" + layerName;
            var symbology = new Symbology();

            // The cast gives null both for a null layer and for any layer that is not a feature
            // layer, so both throw here.
            var featureLayer = layer as IGeoFeatureLayer;
            if (featureLayer == null)
            {
                throw new NotSupportedException(string.Format("Layer {0} is not a feature layer", layerName));
            }

            var renderer = featureLayer.Renderer;
            // All three casts are tried up front; the order of the checks below decides which
            // branch is taken.
            var simpleRenderer = renderer as ISimpleRenderer;
            var uniqueValueRenderer = renderer as IUniqueValueRenderer;
            var classBreaksRenderer = renderer as IClassBreaksRenderer;

            if (simpleRenderer != null)
            {
                // A simple renderer gives one rule whose label is both its name and its title.
                // Field stays unset, so SLDFile writes no filter and the rule matches every
                // feature.
                AddRule(symbology, simpleRenderer.Label, simpleRenderer.Label, simpleRenderer.Symbol, folder);
            }
            else if (uniqueValueRenderer != null)
            {
                // A value of several fields joins them in one string, which one filter can't
                // compare.
                if (uniqueValueRenderer.FieldCount != 1)
                {
                    throw new NotSupportedException(string.Format("Layer {0}: unique values on {1} fields", layerName, uniqueValueRenderer.FieldCount));
                }

                // The single field is shared by every value rule.
                var field = uniqueValueRenderer.get_Field(0);
                for (int i = 0; i < uniqueValueRenderer.ValueCount; i++)
                {
                    var value = uniqueValueRenderer.get_Value(i);
                    // The raw value becomes the rule name and the renderer's label becomes its
                    // title; rules keep the renderer's value order.
                    var rule = AddRule(symbology, value, uniqueValueRenderer.get_Label(value), uniqueValueRenderer.get_Symbol(value), folder);
                    // Setting both Field and Value makes SLDFile write a PropertyIsEqualTo filter
                    // on this value.
                    rule.Field = field;
                    rule.Value = value;
                }

                if (uniqueValueRenderer.UseDefaultSymbol)
                {
                    var label = uniqueValueRenderer.DefaultLabel;
                    // The default rule comes last and has no Field. IsDefault makes SLDFile write
                    // an ElseFilter, so it catches the features no other rule matched.
                    AddRule(symbology, label, label, uniqueValueRenderer.DefaultSymbol, folder).IsDefault = true;
                }
            }
            else if (classBreaksRenderer != null)
            {
                // Each class runs from the break before it, exclusive, to its own break; the first
                // one from the minimum, inclusive.
                var minimum = classBreaksRenderer.MinimumBreak;
                for (int i = 0; i < classBreaksRenderer.BreakCount; i++)
                {
                    var label = classBreaksRenderer.get_Label(i);
                    var rule = AddRule(symbology, label, label, classBreaksRenderer.get_Symbol(i), folder);
                    // Value stays null here, which makes SLDFile write a range filter. Example:
                    // MinimumBreak 0 and breaks 10 and 20 give rule 0 as 0 <= x <= 10 and rule 1
                    // as 10 < x <= 20.
                    rule.Field = classBreaksRenderer.Field;
                    rule.Minimum = minimum;
                    rule.MinimumIncluded = i == 0;
                    rule.Maximum = classBreaksRenderer.get_Break(i);
                    // Carrying each break forward as the next minimum makes neighbouring classes
                    // share a boundary without overlapping.
                    minimum = rule.Maximum;
                }
            }
            else
            {
                // This branch is also reached when Renderer is null, and the message then names
                // (none).
                throw new NotSupportedException(string.Format("Layer {0}: renderer {1} has no SLD form", layerName, renderer == null ? "(none)" : renderer.GetType().Name));
            }

            _logger.Trace(string.Format("Layer {0}: {1} style rule(s) read", layerName, symbology.Rules.Count));
            return symbology;
        }

        private SymbologyRule AddRule(Symbology symbology, string name, string title, ISymbol symbol, string folder)
        {
            // GetSymbolizer runs before the rule is added, so an unsupported symbol throws before
            // anything is appended.
            var rule = new SymbologyRule { Name = name, Title = title, Symbolizer = GetSymbolizer(symbol, folder) };
            symbology.Rules.Add(rule);
            return rule;
        }

        private Symbolizer GetSymbolizer(ISymbol symbol, string folder)
        {
            // The kinds are checked in this order: fill, then line, then marker.
            var fillSymbol = symbol as IFillSymbol;
            var lineSymbol = symbol as ILineSymbol;
            var markerSymbol = symbol as IMarkerSymbol;

            if (fillSymbol != null)
            {
                // Either Fill or Stroke may be null (a hollow fill, a missing or colourless
                // outline); SLDFile then just leaves that element out.
                return new Symbolizer { Type = SymbolizerType.Polygon, Fill = GetFill(fillSymbol, folder), Stroke = GetStroke(fillSymbol.Outline, folder) };
            }
            if (lineSymbol != null)
            {
                return new Symbolizer { Type = SymbolizerType.Line, Stroke = GetStroke(lineSymbol, folder) };
            }
            if (markerSymbol != null)
            {
                return GetPointSymbolizer(markerSymbol, folder);
            }

            // A null symbol also ends here, because every cast above fails; the message then names
            // (none).
            throw Unsupported(symbol);
        }

        private Fill GetFill(IFillSymbol symbol, string folder)
        {
            var pictureFill = symbol as IPictureFillSymbol;
            if (pictureFill != null)
            {
                // A picture fill carries only an image; Color stays null.
                return new Fill { Image = ImageName(_createImage.ExtractImage(pictureFill, folder)) };
            }

            var simpleFill = symbol as ISimpleFillSymbol;
            if (simpleFill == null)
            {
                throw Unsupported(symbol);
            }
            if (simpleFill.Style == esriSimpleFillStyle.esriSFSNull || simpleFill.Style == esriSimpleFillStyle.esriSFSHollow)
            {
                // Null and hollow styles give no Fill instead of throwing, so the polygon can
                // still be drawn by its outline alone.
                return null;
            }
            // Hatches have no plain SLD fill.
            if (simpleFill.Style != esriSimpleFillStyle.esriSFSSolid)
            {
                throw Unsupported(symbol, simpleFill.Style.ToString());
            }

            var color = GetColor(simpleFill.Color);
            // A transparent or missing colour also gives no Fill.
            return color == null ? null : new Fill { Color = color };
        }

        /// <summary>
        /// Returns null for a missing line, a null style or a line without colour.
        /// </summary>
        private Stroke GetStroke(ILineSymbol symbol, string folder)
        {
            if (symbol == null)
            {
                return null;
            }

            var pictureLine = symbol as IPictureLineSymbol;
            if (pictureLine != null)
            {
                // A picture line keeps its own width, which SLDFile writes as stroke-width.
                return new Stroke { Image = ImageName(_createImage.ExtractImage(pictureLine, folder)), Width = pictureLine.Width };
            }

            var simpleLine = symbol as ISimpleLineSymbol;
            if (simpleLine == null)
            {
                throw Unsupported(symbol);
            }
            if (simpleLine.Style == esriSimpleLineStyle.esriSLSNull)
            {
                // A null line style gives no Stroke rather than an error.
                return null;
            }
            // Dashes and dots have no pattern given here to write as a dash array.
            if (simpleLine.Style != esriSimpleLineStyle.esriSLSSolid && simpleLine.Style != esriSimpleLineStyle.esriSLSInsideFrame)
            {
                throw Unsupported(symbol, simpleLine.Style.ToString());
            }

            var color = GetColor(simpleLine.Color);
            // InsideFrame is written like a solid line. The width is passed on unchanged.
            return color == null ? null : new Stroke { Color = color, Width = simpleLine.Width };
        }

        private Symbolizer GetPointSymbolizer(IMarkerSymbol symbol, string folder)
        {
            // Size is set for every marker kind, and SLDFile writes it as the Graphic size.
            var symbolizer = new Symbolizer { Type = SymbolizerType.Point, Size = symbol.Size };

            var characterMarker = symbol as ICharacterMarkerSymbol;
            var pictureMarker = symbol as IPictureMarkerSymbol;
            var simpleMarker = symbol as ISimpleMarkerSymbol;

            // A character marker becomes an image file rather than a well-known mark; the checks
            // run character, picture, then simple.
            if (characterMarker != null)
            {
                symbolizer.Image = ImageName(_createImage.CreateImageFromText(characterMarker, folder));
            }
            else if (pictureMarker != null)
            {
                symbolizer.Image = ImageName(_createImage.ExtractImage(pictureMarker, folder));
            }
            else if (simpleMarker != null)
            {
                // This throws for marker styles outside the four that GetWellKnownName names.
                symbolizer.WellKnownName = GetWellKnownName(simpleMarker);
                var color = GetColor(simpleMarker.Color);
                symbolizer.Fill = color == null ? null : new Fill { Color = color };
                // Without Outline, Stroke stays null and the mark gets a fill only; when present,
                // OutlineSize becomes the stroke width.
                if (simpleMarker.Outline)
                {
                    var outlineColor = GetColor(simpleMarker.OutlineColor);
                    symbolizer.Stroke = outlineColor == null ? null : new Stroke { Color = outlineColor, Width = simpleMarker.OutlineSize };
                }
            }
            else
            {
                throw Unsupported(symbol);
            }

            return symbolizer;
        }

        private string GetWellKnownName(ISimpleMarkerSymbol symbol)
        {
            // Maps the four marker styles that have an SLD well-known name; the names are lower
            // case, as SLD spells them.
            switch (symbol.Style)
            {
                case esriSimpleMarkerStyle.esriSMSCircle:
                    return "circle";
                case esriSimpleMarkerStyle.esriSMSSquare:
                    return "square";
                case esriSimpleMarkerStyle.esriSMSCross:
                    return "cross";
                case esriSimpleMarkerStyle.esriSMSX:
                    return "x";
                default:
                    // SLD names no diamond.
                    throw Unsupported(symbol, symbol.Style.ToString());
            }
        }

        /// <summary>
        /// Returns null for a missing colour and for a fully transparent one ("no colour").
        /// </summary>
        private RgbColor GetColor(IColor color)
        {
            // Any nonzero Transparency counts as a colour; only its RGB is carried on, not the
            // transparency value.
            if (color == null || color.Transparency == 0)
            {
                return null;
            }

            // RGB is a packed integer. Assigning it to a fresh RGB colour object lets Red, Green
            // and Blue be read as separate channels without unpacking bits here.
            var rgb = _arcObjectFactory.CreateRgbColor();
            rgb.RGB = color.RGB;
            return new RgbColor { Red = rgb.Red, Green = rgb.Green, Blue = rgb.Blue };
        }

        /// <summary>
        /// The style names each image by its file name, as it lies beside style.sld.
        /// </summary>
        private static string ImageName(string imagePath)
        {
            // C:\t\roads\img1.png gives img1.png; a path with no backslash comes back whole,
            // because LastIndexOf then gives -1.
            return imagePath.Substring(imagePath.LastIndexOf('\\') + 1);
        }

        /// <summary>
        /// Returns the exception instead of throwing it, so callers write throw Unsupported(...)
        /// and every path visibly ends in a throw. A style, when given, is added after the symbol
        /// type name, separated by a space.
        /// </summary>
        private static NotSupportedException Unsupported(ISymbol symbol, string style = null)
        {
            var symbolName = symbol == null ? "(none)" : symbol.GetType().Name;
            return new NotSupportedException(string.Format("Symbol {0}{1} has no SLD form", symbolName, style == null ? string.Empty : " " + style));
        }
    }
}
