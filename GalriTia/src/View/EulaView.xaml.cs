using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using GalriTia.ViewModel;

namespace GalriTia.View
{
    /// <summary>
    /// Shows the licence agreement file that the view model names, with Agree and Disagree.
    /// </summary>
    public partial class EulaView : UserControl
    {
        public EulaView()
        {
            InitializeComponent();
            Loaded += OnLoaded;
        }

        /// <summary>
        /// The view model names no file once the agreement has been accepted.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            var file = ((EulaViewModel)DataContext).File;
            if (String.IsNullOrEmpty(file))
                return;

            using (var stream = File.OpenRead(file))
            {
                new TextRange(agreement.Document.ContentStart, agreement.Document.ContentEnd).Load(stream, DataFormats.Rtf);
            }
        }
    }
}
