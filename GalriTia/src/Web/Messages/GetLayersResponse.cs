// ReSharper disable CheckNamespace

using System.Collections.Generic;

namespace GalriTia.Web.Messages
{
    /// <summary>
    /// The layer list sits directly under data, not in a wrapper object.
    /// </summary>
    public class GetLayersResponse : WebResponse
    {
        public List<JallenexLayer> data { get; set; }
    }
}
