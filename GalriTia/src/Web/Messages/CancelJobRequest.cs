// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Same fields as SubmitJobRequest, which is the type CancelJobAsync serializes for its body.
    /// </summary>
    public class CancelJobRequest
    {
        public string job_id { get; set; }

        public string client { get; set; }
    }
}
