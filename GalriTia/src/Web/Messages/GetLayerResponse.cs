// ReSharper disable CheckNamespace

using System;

namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Unlike the other responses here, the layer fields sit at the top level rather than under
    /// data; they mirror JallenexLayer one for one.
    /// </summary>
    public class GetLayerResponse : WebResponse
    {
        public string layer_name { get; set; }

        public bool configured { get; set; }

        public string display_name { get; set; }

        public string client_display_name { get; set; }

        public string published_id { get; set; }

        public string staging_id { get; set; }

        public string shape_type { get; set; }

        public DateTime last_published { get; set; }

        public int percentage_imported { get; set; }

        public string status { get; set; }
    }
}
