// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// Serialized into the req parameter of the getAllOrganizations call.
    /// </summary>
    public class GetAllOrganizationsRequest
    {
        public string customer_id { get; set; }

        /// <summary>
        /// GetAllOrganizationsAsync always sends true here.
        /// </summary>
        public bool super_exclude_children { get; set; }

        public string client { get; set; }
    }
}
