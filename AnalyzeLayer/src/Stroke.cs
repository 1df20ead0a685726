namespace AnalyzeLayer
{
    /// <summary>
    /// A line of one colour and width, or of a repeated image when Image is set.
    /// </summary>
    public class Stroke
    {
        public RgbColor Color { get; set; }
        public double Width { get; set; }

        /// <summary>
        /// The image file, beside style.sld; null for a plain colour.
        /// </summary>
        public string Image { get; set; }
    }
}
