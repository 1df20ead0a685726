using System.Windows.Controls;

namespace GalriTia.View
{
    /// <summary>
    /// Lets the user choose the organization, and its sub-organization, to upload for.
    /// </summary>
    public partial class OrganizationsView : UserControl
    {
        public OrganizationsView()
        {
            InitializeComponent();
        }
    }
}
