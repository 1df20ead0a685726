using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Carto;
using GalriTia.Model;
using GalriTia.View;

namespace GalriTia
{
    /// <summary>
    /// Interaction logic for MainDockableWindow.xaml
    /// </summary>
    public partial class MainDockableWindow : System.Windows.Controls.UserControl
    {
        public MainDockableWindow()
        {
            InitializeComponent();
        }

        public void OnMapsChanged()
        {
            this.JallenexLayersView.OnMapsChanged();
        }

        #region Windows Controls 'closing' functions

        /// <summary>
        /// Passes JobsView's answer through unchanged; the other views have no say in whether the
        /// document closes.
        /// </summary>
        public bool OnBeforeCloseDocument()
        {
            return JobsView.OnBeforeCloseDocument();
        }

        /// <summary>
        /// Called at shutdown from the add-in object's OnShutdown.
        /// Clean up the windows controls in here ala WPF guidance. 
        /// </summary>
        public void OnShutdown()
        {
            // Only JallenexLayersView is cleaned up here.
            this.JallenexLayersView.OnShutdown();
        }

        #endregion

        /// <summary>
        /// dockable window and can be accessed by using the IDockableWindowDef interface
        /// </summary>
        public class AddinImpl : ESRI.ArcGIS.Desktop.AddIns.DockableWindow
        {
            private System.Windows.Forms.Integration.ElementHost windowUI = null;

            public AddinImpl()
            {
            }

            public MainDockableWindow DockableWindow
            {
                // Valid only after OnCreateChild has run; before that windowUI is null and this
                // throws NullReferenceException.
                get { return (MainDockableWindow)this.windowUI.Child; }
            }

            /// <summary>
            /// Host the WPF UserControl in a dockable window
            /// </summary>
            /// <returns>The dockable window's window handle</returns>
            protected override IntPtr OnCreateChild()
            {
                // The WPF control is hosted in an ElementHost because the dockable window expects
                // a window handle; reading Handle creates it.
                this.windowUI = new System.Windows.Forms.Integration.ElementHost();

                this.windowUI.Child = new MainDockableWindow();
                return this.windowUI.Handle;
            }

            protected override void Dispose(bool disposing)
            {
                // The host is disposed before the base class, and only if a child window was ever
                // created.
                if (this.windowUI != null)
                    this.windowUI.Dispose();

                base.Dispose(disposing);
            }

        }

    }
}
