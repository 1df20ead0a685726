namespace AnalyzeLayer
{
    /// <summary>
    /// A fill of one colour, or of a tiled image when Image is set.
    /// </summary>
    public class Fill
    {
        public RgbColor Color { get; set; }

        /// <summary>
        /// The image file, beside style.sld; null for a plain colour.
        /// </summary>
        public string Image { get; set; }
    }
}
