namespace GalriTia.Model
{
    /// <summary>
    /// The server's reply after a layer has been prepared for upload.
    /// </summary>
    public class PrepareForUploadResult
    {
        //
        // Summary:
        //     The organization ID of this upload job.
        public string CustomerId { get; set; }
        //
        // Summary:
        //     The name of the uploaded layer.
        public string LayerName { get; set; }
        //
        // Summary:
        //     If this is a new layer, the format of the data being uploaded.
        public string FileFormat { get; set; }
        //
        // Summary:
        //     True if the layer is a new layer on the server (the layer didn't exist before
        //     and is now being prepared for upload). False if the layer is pre-existing.
        public bool NewLayer { get; set; }
        //
        // Summary:
        //     Corresponds to the layer 'Status' after preparing the layer for upload.
        public string Status { get; set; }
        //
        // Summary:
        //     The userId that is requesting this layer to be prepared.
        public string UserId { get; set; }
    }
}
