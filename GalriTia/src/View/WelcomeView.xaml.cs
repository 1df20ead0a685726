using System.Windows.Controls;

namespace GalriTia.View
{
    /// <summary>
    /// Greets the user after signing in, unless they asked not to see it again.
    /// </summary>
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
