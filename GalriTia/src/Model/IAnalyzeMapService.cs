using System;
using System.Collections.Generic;

namespace GalriTia.Model
{
    /// <summary>
    /// The layers of the map open in the host.
    /// </summary>
    public interface IAnalyzeMapService
    {
        /// <summary>
        /// The callback gets the feature layers of the focus map.
        /// </summary>
        void GetMapLayers(Action<ICollection<EsriLayer>> callback);
    }
}
