namespace AnalyzeLayer
{
    public enum SymbolizerType
    {
        Polygon,
        Line,
        Point
    }

    /// <summary>
    /// How a rule draws: a polygon's fill and outline, a line's stroke, or a point's mark or
    /// image.
    /// </summary>
    public class Symbolizer
    {
        public SymbolizerType Type { get; set; }

        /// <summary>
        /// The polygon's or the mark's fill; null for none.
        /// </summary>
        public Fill Fill { get; set; }

        /// <summary>
        /// The line, the polygon's outline or the mark's outline; null for none.
        /// </summary>
        public Stroke Stroke { get; set; }

        /// <summary>
        /// The point's mark shape (circle, square, cross, x); null when the point is an image.
        /// </summary>
        public string WellKnownName { get; set; }

        /// <summary>
        /// The point's image file, beside style.sld; null when the point is a mark.
        /// </summary>
        public string Image { get; set; }

        /// <summary>
        /// The point's size.
        /// </summary>
        public double Size { get; set; }
    }
}
