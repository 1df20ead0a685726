// ReSharper disable CheckNamespace


namespace GalriTia.Web.Messages
{
    /// <summary>
    /// One organization in the list. Child entries point to their parent through
    /// parent_customer_id.
    /// </summary>
    public class Organization
    {
        /// <summary>
        /// A customer ID.
        /// </summary>
        public string customer_id { get; set; }

        public string customer_name { get; set; }

        public bool is_parent { get; set; }

        public string parent_customer_id { get; set; }
    }
}
