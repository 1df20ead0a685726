using System.Windows.Controls;

namespace GalriTia.View
{
    /// <summary>
    /// Adds a map layer as a new hosted layer, with its geo transformation and new name.
    /// </summary>
    public partial class AddLayerView : UserControl
    {
        public AddLayerView()
        {
            InitializeComponent();
        }
    }
}
