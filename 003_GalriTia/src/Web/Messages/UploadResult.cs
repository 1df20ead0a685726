// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Reply to prepareForUpload. Its job_id is the ID passed to the upload and job calls that
    /// follow.
    /// </summary>
    public class PrepareForUploadResponse : WebResponse
    {
        public UploadResult data { get; set; }
    }

    /// <summary>
    /// Reply to uploadData, in the same shape as the prepare reply.
    /// </summary>
    public class UploadDataResponse : WebResponse
    {
        public UploadResult data { get; set; }
    }

    /// <summary>
    /// Job state shared by the prepare and upload replies. The field names are the server's wire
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
