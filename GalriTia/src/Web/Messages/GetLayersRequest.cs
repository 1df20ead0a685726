// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Body of getLayers; the session key goes as a separate parameter.
    /// </summary>
    public class GetLayersRequest
    {
        public string customer_id { get; set; }

        public string client { get; set; }
    }
}
