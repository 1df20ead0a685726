namespace GalriTia.Model
{
    /// <summary>
    /// An organization the user can upload for.
    /// </summary>
    public class Organization
    {
        //
        // Summary:
        //     The organization name.
        public string CustomerName { get; set; }
        //
        // Summary:
        //     The organization id.
        public string CustomerId { get; set; }
        //
        // Summary:
        //     Does the organization have more child organizations that are not in the children
        //     list.
        public bool HasMoreChildren { get; set; }
    }
}
