/*
 * Lowercases a display name after turning each run of spaces, underscores or non-word characters
 * into an underscore.
 */
using System.Text.RegularExpressions;

namespace GalriTia.Utility
{
    public class LayerNameFixerUpper
    {
        public static string DisplayNameToJallenexDatabaseName(string displayName)
        {
            // Example: "Road Map-2" becomes "road_map_2". The alternatives are tried in order, so
            // "A -B" becomes "a__b".
            return Regex.Replace(displayName, @" +|_+|\W+", "_").ToLowerInvariant();
        }
    }
}

#pragma warning restore 1591
