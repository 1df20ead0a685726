using System;
using System.Collections.Generic;
using ESRI.ArcGIS.Carto;

namespace GalriTia
{
    /// <summary>
    /// The add-in extension as the rest of the add-in sees it: the map in focus and the names of
    /// the layers already held on the server. Tests can put their own in its place.
    /// </summary>
    public interface IRalteniaExtension : IDisposable
    {
        /// <summary>
        /// Database names of the hosted layers listed for the chosen organization.
        /// </summary>
        IList<string> JallenexLayerNames { get; }

        /// <summary>
        /// The focus map of the open document.
        /// </summary>
        IMap GetMap();
    }
}
