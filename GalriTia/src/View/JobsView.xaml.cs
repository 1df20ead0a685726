using System.Windows.Controls;
using GalriTia.ViewModel;

namespace GalriTia.View
{
    /// <summary>
    /// Shows each upload job with its status and progress, and offers cancelling them all.
    /// </summary>
    public partial class JobsView : UserControl
    {
        public JobsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// True cancels the document's closing.
        /// </summary>
        public bool OnBeforeCloseDocument()
        {
            return ((JobsViewModel)DataContext).OnBeforeCloseDocument();
        }
    }
}
