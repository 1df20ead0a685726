using System;
using System.Collections.Generic;
using GalriTia.Model;

namespace GalriTia.Design
{
    /// <summary>
    /// Design-time organizations: a parent and a single office at the top, and one child under
    /// any organization asked for by id.
    /// </summary>
    public class DesignOrganizationAdminService : IOrganizationAdminService
    {
        public void GetAllOrganizations(string key, string customerId, Action<bool, ICollection<Organization>, Organization, string, string> callback)
        {
            var organizations = new List<Organization>();
            if (string.IsNullOrEmpty(customerId))
            {
                organizations.Add(new Organization { CustomerId = "1", CustomerName = "County Office", HasMoreChildren = true });
                organizations.Add(new Organization { CustomerId = "2", CustomerName = "Water District", HasMoreChildren = false });
            }
            else
            {
                organizations.Add(new Organization { CustomerId = customerId + "-1", CustomerName = "City Office", HasMoreChildren = false });
            }

            callback(true, organizations, organizations[0], string.Empty, string.Empty);
        }
    }
}
