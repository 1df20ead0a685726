/*
 * Holds red, green and blue components and formats them as an HTML hex colour string.
 */
namespace AnalyzeLayer
{
    public class RgbColor
    {
        public int Red { get; set; }
        public int Green { get; set; }
        public int Blue { get; set; }

        public string HtmlColor
        {
            get
            {
                return ColorConverter.GetHtmlColor(Red, Green, Blue);
            }
        }
    }
}
