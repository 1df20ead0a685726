using System.Windows.Controls;

namespace GalriTia.View
{
    /// <summary>
    /// Pairs each selected hosted layer with the map layer, and geo transformation, to update it
    /// from.
    /// </summary>
    public partial class RepublishView : UserControl
    {
        public RepublishView()
        {
            InitializeComponent();
        }
    }
}
