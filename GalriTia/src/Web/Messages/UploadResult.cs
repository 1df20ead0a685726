// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Job state in the upload reply. The field names are the server's wire
    /// names.
    /// </summary>
    public class UploadResult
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
