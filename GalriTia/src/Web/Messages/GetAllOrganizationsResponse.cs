// ReSharper disable CheckNamespace

using System.Collections.Generic;

namespace GalriTia.Web.Messages
{
    /// <summary>
    /// The organizations are nested two levels down: data, then organizations.
    /// </summary>
    public class GetAllOrganizationsResponse : WebResponse
    {
        public GetAllOrganizationsResponseData data { get; set; }

        /// <summary>
        /// The all_organizations flag arrives alongside the list in the same data object.
        /// </summary>
        public class GetAllOrganizationsResponseData
        {
            public bool all_organizations { get; set; }

            public List<Organization> organizations { get; set; }
        }
    }
}
