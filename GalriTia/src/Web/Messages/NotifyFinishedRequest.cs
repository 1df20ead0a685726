// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Body of notifyFinished; job_id and client are its only JSON keys.
    /// </summary>
    public class NotifyFinishedRequest
    {
        public string job_id { get; set; }

        public string client { get; set; }
    }
}
