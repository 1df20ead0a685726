/*
 * Formats three colour components as an HTML hex colour; red 255, green 128, blue 0 gives #FF8000.
 */
namespace AnalyzeLayer
{
    public class ColorConverter
    {
        public static string GetHtmlColor(int red, int green, int blue)
        {
            return string.Format("#{0}{1}{2}", red.ToString("X2"), green.ToString("X2"), blue.ToString("X2"));
        }
    }
}
