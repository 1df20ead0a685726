// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Reply to submitJob; the job state sits under data.
    /// </summary>
    public class SubmitJobResponse : WebResponse
    {
        public SubmitJobResult data { get; set; }
    }

    /// <summary>
    /// Shares every field with CancelJobResult and NotifyFinishedResult; the property names are the
    /// server's JSON keys, hence the underscores.
    /// </summary>
    public class SubmitJobResult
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
