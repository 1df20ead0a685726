using System;
using System.Collections.Generic;

namespace GalriTia.Model
{
    /// <summary>
    /// The organizations the signed-in user may upload for.
    /// </summary>
    public interface IOrganizationAdminService
    {
        /// <summary>
        /// An empty customerId asks for the user's own organizations; a customer id asks for that
        /// organization's children. The callback gets whether the user may view all
        /// organizations, the list, the user's organization, the error code and the message.
        /// </summary>
        void GetAllOrganizations(string key, string customerId, Action<bool, ICollection<Organization>, Organization, string, string> callback);
    }
}
