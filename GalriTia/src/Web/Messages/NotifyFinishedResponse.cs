// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Reply to notifyFinished, with the job state nested under data.
    /// </summary>
    public class NotifyFinishedResponse : WebResponse
    {
        public NotifyFinishedResult data { get; set; }
    }

    /// <summary>
    /// Same fields as SubmitJobResult and CancelJobResult, so all three replies carry job state in
    /// the same shape.
    /// </summary>
    public class NotifyFinishedResult
    {
        public string job_id { get; set; }

        public string layer_name { get; set; }

        public string file_format { get; set; }

        public bool new_layer { get; set; }

        public string customer_id { get; set; }

        public string user_id { get; set; }

        public string status { get; set; }

        public bool data { get; set; }

        public bool symbology { get; set; }

        public bool schema_mismatch { get; set; }
    }
}
