// ReSharper disable CheckNamespace

using System.Collections.Generic;

namespace GalriTia.Web.Messages
{
    public class GetStatusResponse : WebResponse
    {
        public GetStatusResult data { get; set; }
    }

    /// <summary>
    /// Carries the polled job id with full JallenexLayer records, each holding its own status
    /// string.
    /// </summary>
    public class GetStatusResult
    {
        public string job_id { get; set; }

        public List<JallenexLayer> layers { get; set; }
    }
}
