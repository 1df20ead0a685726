using System;
using System.Windows;
using System.Windows.Controls;
using GalriTia.ViewModel;

namespace GalriTia.View
{
    /// <summary>
    /// The sign-in screen. A password box can't be bound, so its password is handed to LogOn here.
    /// </summary>
    public partial class LogOnView : UserControl
    {
        public LogOnView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// An empty box signs in with the password remembered from the last sign-in.
        /// </summary>
        private void OnLogOnClick(object sender, RoutedEventArgs e)
        {
            var viewModel = (LogOnViewModel)DataContext;
            viewModel.LogOn(String.IsNullOrEmpty(passwordBox.Password) ? viewModel.GetPassword() : passwordBox.Password);
        }
    }
}
