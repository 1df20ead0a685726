// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// GetLayerAsync fills every field, sending an empty string for any id passed as null.
    /// </summary>
    public class GetLayerRequest
    {
        public string staging_id { get; set; }

        public string published_id { get; set; }

        public string customer_id { get; set; }

        public string client { get; set; }
    }
}
