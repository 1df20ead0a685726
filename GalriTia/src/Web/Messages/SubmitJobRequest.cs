// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Also the body of CancelJobAsync; only the tsk value tells the two requests apart.
    /// </summary>
    public class SubmitJobRequest
    {
        public string job_id { get; set; }

        public string client { get; set; }
    }
}
