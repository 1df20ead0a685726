using System.Collections.Generic;

namespace GalriTia
{
    /// <summary>
    /// What a listed map layer asks of the map it came from.
    /// </summary>
    public interface IAnalyzeLayers
    {
        /// <summary>
        /// Names of the geographic transformations that take the named feature layer's data to
        /// WGS 1984.
        /// </summary>
        ICollection<string> GetGeoTransformations(string layerName);
    }
}
