/*
 * Serializes a Symbology from AnalyzeMap into an SLD 1.0 XML document on a stream the caller owns.
 * writeSLD writes the fixed envelope (StyledLayerDescriptor, NamedLayer, UserStyle and
 * FeatureTypeStyle, with the layer name on both named levels) and then one Rule per symbology
 * rule, in order. WriteRule chooses the filter from the rule's IsDefault, Field and Value, and
 * WriteSymbolizer nests fills, strokes and graphics beneath it. Images are referenced only by the
 * file name AnalyzeMap kept. Every number goes through Number, so the output is the same in any
 * culture.
 */
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;
using Utilities;

namespace AnalyzeLayer
{
    /// <summary>
    /// Writes a layer's symbology as a Styled Layer Descriptor 1.0 document.
    /// </summary>
    public class SLDFile
    {
        /// <summary>
        /// These are the four namespaces the document uses: SLD elements, OGC filter elements,
        /// xlink for image links, and xsi for schemaLocation.
        /// </summary>
        private const string SldNamespace = "http://www.opengis.net/sld";
        private const string OgcNamespace = "http://www.opengis.net/ogc";
        private const string XlinkNamespace = "http://www.w3.org/1999/xlink";
        private const string XsiNamespace = "http://www.w3.org/2001/XMLSchema-instance";

        private readonly ILogger _logger;

        public SLDFile(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Writes the style of layerName to stream, one rule per symbology rule; the stream is
        /// left open for the caller to close.
        /// </summary>
        public void writeSLD(Symbology symbology, Stream stream, string layerName)
        {
            // UTF8Encoding(false) leaves out the byte-order mark. CloseOutput false keeps the
            // stream open when the writer is disposed, and disposing still flushes all output to
            // it.
            var settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false), CloseOutput = false };
            using (var writer = XmlWriter.Create(stream, settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("StyledLayerDescriptor", SldNamespace);
                writer.WriteAttributeString("version", "1.0.0");
                // Declaring the prefixes on the root lets the filters and links below use ogc: and
                // xlink: without declaring their namespaces again.
                writer.WriteAttributeString("xmlns", "ogc", null, OgcNamespace);
                writer.WriteAttributeString("xmlns", "xlink", null, XlinkNamespace);
                writer.WriteAttributeString("xmlns", "xsi", null, XsiNamespace);
                // xsi:schemaLocation pairs the SLD namespace with the schema URL, separated by a
                // space.
                writer.WriteAttributeString("schemaLocation", XsiNamespace, SldNamespace + " http://schemas.opengis.net/sld/1.0.0/StyledLayerDescriptor.xsd");

                writer.WriteStartElement("NamedLayer", SldNamespace);
                writer.WriteElementString("Name", SldNamespace, layerName);
                writer.WriteStartElement("UserStyle", SldNamespace);
                writer.WriteElementString("Name", SldNamespace, layerName);
                writer.WriteStartElement("FeatureTypeStyle", SldNamespace);

                foreach (var rule in symbology.Rules)
                {
                    WriteRule(writer, rule);
                }

                // These four ends close FeatureTypeStyle, UserStyle, NamedLayer and
                // StyledLayerDescriptor, and must match the four starts above.
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndElement();
                writer.WriteEndDocument();
            }

            _logger.Trace(string.Format("Layer {0}: style of {1} rule(s) written", layerName, symbology.Rules.Count));
        }

        private void WriteRule(XmlWriter writer, SymbologyRule rule)
        {
            writer.WriteStartElement("Rule", SldNamespace);
            writer.WriteElementString("Name", SldNamespace, rule.Name);
            writer.WriteElementString("Title", SldNamespace, rule.Title);

            // A default rule gets an ElseFilter even if it has a Field. A rule with neither
            // IsDefault nor Field gets no filter and applies to every feature.
            if (rule.IsDefault)
            {
                writer.WriteStartElement("ElseFilter", SldNamespace);
                writer.WriteEndElement();
            }
            else if (rule.Field != null)
            {
                writer.WriteStartElement("Filter", OgcNamespace);
                // A set Value marks a unique-value rule; otherwise the rule is a class range. For
                // example, minimum 10 (exclusive) and maximum 20 give field > 10 And field <= 20.
                if (rule.Value != null)
                {
                    WriteComparison(writer, "PropertyIsEqualTo", rule.Field, rule.Value);
                }
                else
                {
                    writer.WriteStartElement("And", OgcNamespace);
                    // Only the first class includes its minimum, so >= is used for it and > for
                    // the rest.
                    WriteComparison(writer, rule.MinimumIncluded ? "PropertyIsGreaterThanOrEqualTo" : "PropertyIsGreaterThan", rule.Field, Number(rule.Minimum));
                    WriteComparison(writer, "PropertyIsLessThanOrEqualTo", rule.Field, Number(rule.Maximum));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            WriteSymbolizer(writer, rule.Symbolizer);
            writer.WriteEndElement();
        }

        private void WriteComparison(XmlWriter writer, string comparison, string field, string value)
        {
            writer.WriteStartElement(comparison, OgcNamespace);
            writer.WriteElementString("PropertyName", OgcNamespace, field);
            // The value is written as literal text, exactly as given.
            writer.WriteElementString("Literal", OgcNamespace, value);
            writer.WriteEndElement();
        }

        private void WriteSymbolizer(XmlWriter writer, Symbolizer symbolizer)
        {
            // The enum name forms the element name: Point, Line and Polygon give PointSymbolizer,
            // LineSymbolizer and PolygonSymbolizer.
            writer.WriteStartElement(symbolizer.Type + "Symbolizer", SldNamespace);

            if (symbolizer.Type == SymbolizerType.Point)
            {
                writer.WriteStartElement("Graphic", SldNamespace);
                // An image-based point writes an ExternalGraphic and no Mark, so its
                // WellKnownName, Fill and Stroke are not used.
                if (symbolizer.Image != null)
                {
                    WriteExternalGraphic(writer, symbolizer.Image);
                }
                else
                {
                    writer.WriteStartElement("Mark", SldNamespace);
                    writer.WriteElementString("WellKnownName", SldNamespace, symbolizer.WellKnownName);
                    WriteFill(writer, symbolizer.Fill);
                    WriteStroke(writer, symbolizer.Stroke);
                    writer.WriteEndElement();
                }
                // Size follows the ExternalGraphic or Mark, in the element order the SLD Graphic
                // schema requires.
                writer.WriteElementString("Size", SldNamespace, Number(symbolizer.Size));
                writer.WriteEndElement();
            }
            else
            {
                // Lines and polygons write Fill and then Stroke; a line symbolizer from AnalyzeMap
                // has no Fill, so only its Stroke appears.
                WriteFill(writer, symbolizer.Fill);
                WriteStroke(writer, symbolizer.Stroke);
            }

            writer.WriteEndElement();
        }

        private void WriteFill(XmlWriter writer, Fill fill)
        {
            if (fill == null)
            {
                return;
            }

            writer.WriteStartElement("Fill", SldNamespace);
            if (fill.Image != null)
            {
                WriteGraphic(writer, "GraphicFill", fill.Image);
            }
            else
            {
                // Color is set here, because AnalyzeMap creates a Fill only with either an image
                // or a colour.
                WriteCssParameter(writer, "fill", fill.Color.HtmlColor);
            }
            writer.WriteEndElement();
        }

        private void WriteStroke(XmlWriter writer, Stroke stroke)
        {
            if (stroke == null)
            {
                return;
            }

            writer.WriteStartElement("Stroke", SldNamespace);
            if (stroke.Image != null)
            {
                WriteGraphic(writer, "GraphicStroke", stroke.Image);
            }
            else
            {
                WriteCssParameter(writer, "stroke", stroke.Color.HtmlColor);
            }
            // stroke-width is written for image strokes too, taking the picture line's width.
            WriteCssParameter(writer, "stroke-width", Number(stroke.Width));
            writer.WriteEndElement();
        }

        private void WriteGraphic(XmlWriter writer, string elementName, string image)
        {
            writer.WriteStartElement(elementName, SldNamespace);
            writer.WriteStartElement("Graphic", SldNamespace);
            WriteExternalGraphic(writer, image);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Names the image by its file name, relative to the style, as it lies beside style.sld.
        /// </summary>
        private void WriteExternalGraphic(XmlWriter writer, string image)
        {
            writer.WriteStartElement("ExternalGraphic", SldNamespace);
            writer.WriteStartElement("OnlineResource", SldNamespace);
            writer.WriteAttributeString("type", XlinkNamespace, "simple");
            // href is the bare file name, so the image is resolved relative to the style document.
            writer.WriteAttributeString("href", XlinkNamespace, image);
            writer.WriteEndElement();
            writer.WriteElementString("Format", SldNamespace, "image/png");
            writer.WriteEndElement();
        }

        private void WriteCssParameter(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement("CssParameter", SldNamespace);
            // The name attribute carries no namespace, unlike the elements.
            writer.WriteAttributeString("name", name);
            writer.WriteString(value);
            writer.WriteEndElement();
        }

        private static string Number(double value)
        {
            // The R format gives a value that parses back to the same double, and InvariantCulture
            // writes a dot: 2.5 is written as 2.5 even where the culture's decimal separator is a
            // comma.
            return value.ToString("R", CultureInfo.InvariantCulture);
        }
    }
}
