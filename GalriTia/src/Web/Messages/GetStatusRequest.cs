// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Body of getStatus, serialized to JSON in the req parameter.
    /// </summary>
    public class GetStatusRequest
    {
        public string job_id { get; set; }

        public string client { get; set; }
    }
}
