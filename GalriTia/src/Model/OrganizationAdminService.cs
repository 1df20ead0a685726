/*
 * Fetches organizations for a customer through an OrganizationAdminWebService. It returns them via
 * a stored callback together with a flag for viewing all organizations, the organization picked as
 * the user's own, the error code and the user message. GetAllOrganizations saves the callback and
 * starts the async call, and the completion handler maps each web organization and picks the
 * user's one. Failure passes false and nulls, except code FWK-1012, which broadcasts LogoutData
 * instead of calling back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using GalriTia.Utility;
using GalriTia.Web;
using GalriTia.Web.EventArgs;

namespace GalriTia.Model
{
    public class OrganizationAdminService : IOrganizationAdminService
    {
        #region Constructors

        public OrganizationAdminService()
        {
            webService = new OrganizationAdminWebService();
            webService.GetAllOrganizationsCompleted += OnGetAllOrganizationsCompleted;
        }

        #endregion Constructors

        #region Organization Code

        private OrganizationAdminWebService webService;

        public void GetAllOrganizations(string key, string customerId,
            Action<bool, ICollection<Organization>, Organization, string, string> callback)
        {
            // Replaces any earlier stored callback, so a completion arriving after this point is
            // delivered here.
            this.callback = callback;

            webService.GetAllOrganizationsAsync(key, customerId);
        }

        private Action<bool, ICollection<Organization>, Organization, string, string> callback;

        private void OnGetAllOrganizationsCompleted(object sender, GetAllOrganizationsCompletedEventArgs e)
        {
            if (e.success)
            {                
                var viewAllOrganizations = e.response.all_organizations;
                var organizations = new List<Organization>();

                foreach (var webOrganization in e.response.organizations)
                {
                    var organization = new Organization {
                        CustomerId = webOrganization.customer_id,
                        CustomerName = webOrganization.customer_name,
                        HasMoreChildren = e.response.all_organizations && webOrganization.is_parent
                    };
                    organizations.Add(organization);
                }

                var activeUserOrg = GetUsersOrganization(organizations, e);
                
                callback(viewAllOrganizations, organizations, activeUserOrg, e.error_code, e.user_message);
            }
            else if (e.error_code == "FWK-1012") // 1012 for invalid licensing
            {
                var data = new LogoutData { Message = e.user_message };
                Messenger.Default.Send(data);
            }
            else
            {
                callback(false, null, null, e.error_code, e.user_message);
            }
        }

        /// <summary>
        /// Returns the first organization that is a parent in the response, matched by customer id.
        /// With no parent it falls back to the first in the list, and to null when the list is
        /// empty. For example, entries A (not parent) and B (parent) give B.
        /// </summary>
        private Organization GetUsersOrganization(List<Organization> organizations, GetAllOrganizationsCompletedEventArgs e)
        {            
            return (from x in e.response.organizations
                from y in organizations
                    where x.is_parent && x.customer_id == y.CustomerId
                    select y).FirstOrDefault() ?? organizations.FirstOrDefault();            
        }        

        #endregion Organization Code        
    }
}
