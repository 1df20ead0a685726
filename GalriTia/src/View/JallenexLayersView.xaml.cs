using System.Windows.Controls;
using GalriTia.ViewModel;

namespace GalriTia.View
{
    /// <summary>
    /// Lists the organization's published layers and offers adding a layer and updating the
    /// selected layers' data or symbology.
    /// </summary>
    public partial class JallenexLayersView : UserControl
    {
        public JallenexLayersView()
        {
            InitializeComponent();
        }

        public void OnMapsChanged()
        {
            ((JallenexLayersViewModel)DataContext).OnMapsChanged();
        }

        public void OnShutdown()
        {
            ((JallenexLayersViewModel)DataContext).OnShutdown();
        }
    }
}
