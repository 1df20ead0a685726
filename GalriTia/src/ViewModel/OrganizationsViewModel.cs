/*
 * Drives a two-level organization picker from an authentication key. When an AuthenticateData
 * message arrives, the key is stored and top-level organizations are requested. The callback fills
 * Organizations, which selects its first entry, and then selects the user's own organization.
 * Selecting an organization that has more children shows the sub-organization list and requests
 * those children with the same key; otherwise the list is hidden and the organization is sent
 * through the messenger as the chosen one. Filling SubOrganizations selects its first entry, and
 * each sub-organization change is sent the same way.
 */
using System;
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using GalriTia.Model;
using GalriTia.Utility;
using RestSharp;
using ESRI.ArcGIS.ArcMapUI;
using System.Windows;

namespace GalriTia.ViewModel
{
    public class OrganizationsViewModel : ViewModelBase
    {
        private const string KeyPropertyName = "Key";

        private IOrganizationAdminService organizationAdminModel;
        /// <summary>
        /// Null until the first AuthenticateData message. ReceiveKey overwrites it on each message,
        /// and later sub-organization requests reuse the latest value.
        /// </summary>
        private string key;

        public OrganizationsViewModel(IOrganizationAdminService organizationAdminModel)
        {
            this.organizationAdminModel = organizationAdminModel;
            // Loading starts only when some other part of the program sends AuthenticateData
            // through the default messenger.
            Messenger.Default.Register<AuthenticateData>(this, ReceiveKey);
        }

        private const string OrganizationsPropertyName = "Organizations";
        private const string SelectedOrganizationPropertyName = "SelectedOrganization";

        private const string SubOrganizationsPropertyName = "SubOrganizations";
        private const string SelectedSubOrganizationPropertyName = "SelectedSubOrganization";

        private const string SubOrganizationVisibilityPropertyName = "SubOrganizationVisibility";

        private ICollection<Organization> organizations = new List<Organization>();
        public ICollection<Organization> Organizations
        {
            get
            {
                return organizations;
            }

            set
            {
                if (organizations == value)
                {
                    return;
                }

                organizations = value;
                RaisePropertyChanged(OrganizationsPropertyName);

                // Takes the first entry as the selection. For an empty List, MoveNext fails and
                // Current stays null, which the SelectedOrganization setter ignores.
                var enumerator = organizations.GetEnumerator();
                enumerator.MoveNext();
                SelectedOrganization = enumerator.Current;
            }
        }

        private Organization selectedOrganization;
        public Organization SelectedOrganization
        {
            get
            {
                return selectedOrganization;
            }

            set
            {
                // A null value is dropped, so once an organization is chosen the selection cannot
                // be cleared through this setter.
                if (value == null)
                {
                    return;
                }

                if (selectedOrganization == value)
                {
                    return;
                }

                selectedOrganization = value;
                RaisePropertyChanged(SelectedOrganizationPropertyName);

                if (selectedOrganization.HasMoreChildren)
                {
                    SubOrganizationVisibility = Visibility.Visible;
                    // The child request uses the parent's CustomerId where the top-level request
                    // passes an empty id. Its result arrives in OnGetSubOrganizationsCompleted.
                    organizationAdminModel.GetAllOrganizations(key, selectedOrganization.CustomerId, OnGetSubOrganizationsCompleted);
                }
                else
                {
                    SubOrganizationVisibility = Visibility.Collapsed;
                    // A leaf organization is the final choice, so it is broadcast directly and no
                    // sub-organizations are requested.
                    Messenger.Default.Send<Organization>(selectedOrganization);
                }
            }
        }

        private ICollection<Organization> subOrganizations = new List<Organization>();
        public ICollection<Organization> SubOrganizations
        {
            get
            {
                return subOrganizations;
            }

            set
            {
                if (subOrganizations == value)
                {
                    return;
                }

                subOrganizations = value;
                RaisePropertyChanged(SubOrganizationsPropertyName);

                // Same first-entry pick as Organizations. Here an empty List yields null, and the
                // setter below accepts null.
                var enumerator = subOrganizations.GetEnumerator();
                enumerator.MoveNext();
                SelectedSubOrganization = enumerator.Current;
            }
        }

        private Organization selectedSubOrganization;
        public Organization SelectedSubOrganization
        {
            get
            {
                return selectedSubOrganization;
            }

            set
            {
                if (selectedSubOrganization == value)
                {
                    return;
                }

                selectedSubOrganization = value;
                RaisePropertyChanged(SelectedSubOrganizationPropertyName);

                // Every change is broadcast, including null from an empty sub-organization list.
                Messenger.Default.Send<Organization>(selectedSubOrganization);
            }
        }

        private void ReceiveKey(AuthenticateData data)
        {
            key = data.Key;
            // An empty parent id asks for the top-level list.
            organizationAdminModel.GetAllOrganizations(key, string.Empty, OnGetAllOrganizationsCompleted);
        }

        /// <summary>
        /// Stays collapsed until an organization with more children is selected.
        /// </summary>
        private Visibility subOrganizationVisibility = Visibility.Collapsed;
        public Visibility SubOrganizationVisibility
        {
            get
            {
                return subOrganizationVisibility;
            }

            set
            {
                if (subOrganizationVisibility == value)
                {
                    return;
                }

                subOrganizationVisibility = value;
                RaisePropertyChanged(SubOrganizationVisibilityPropertyName);
            }
        }

        /// <summary>
        /// Order matters. Setting Organizations first selects its first entry, which may itself
        /// start a child request or a broadcast. The user's own organization is selected next and
        /// can trigger a second one. A null usersOrganization leaves the first entry selected.
        /// </summary>
        private void OnGetAllOrganizationsCompleted(bool allOrganizations, ICollection<Organization> organizations,
                                                    Organization usersOrganization, string errorCode,
                                                    string errorMessage)
        {
            if (!String.IsNullOrEmpty(errorCode))
            {
                // On error the message is shown and the current lists and selection stay as they
                // were.
                MessageBox.Show(errorMessage);
                return;
            }

            Organizations = organizations;

            SelectedOrganization = usersOrganization;
        }

        private void OnGetSubOrganizationsCompleted(bool allOrganizations, ICollection<Organization> subOrganizations,
                                                    Organization usersOrganization, string errorCode,
                                                    string errorMessage)
        {
            if (!String.IsNullOrEmpty(errorCode))
            {
                MessageBox.Show(errorMessage);
                return;
            }

            // Through the setter, this also selects and broadcasts the first sub-organization.
            SubOrganizations = subOrganizations;
        }
    }
}
