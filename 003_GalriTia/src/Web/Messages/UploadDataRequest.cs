// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    ///     Class for creating UploadData request messages.
    /// </summary>
    public class UploadDataRequest
    {
        /// <summary>
        /// Property names are the server's field names, so renaming one changes the JSON that is
        /// sent.
        /// </summary>
        public string layer_name { get; set; }

        public string client_display_name { get; set; }

        public string file_format { get; set; }

        public string client { get; set; }

        public string customer_id { get; set; }
    }

    /// <summary>
    ///     Class for creating PrepareForUpload request messages.
    /// </summary>
    public class PrepareForUploadRequest
    {
        /// <summary>
        /// Same fields as UploadDataRequest. The two are kept as separate types, one for each
        /// operation.
        /// </summary>
        public string layer_name { get; set; }

        public string client_display_name { get; set; }

        public string file_format { get; set; }

        public string client { get; set; }

        public string customer_id { get; set; }
    }
}
