/*
 * Add-in extension that owns the main dockable window and relays host document events to it.
 * OnStartup builds the view model locator so the service locator can supply the logger, finds the
 * dockable window and its implementation, then subscribes to close, open, new and maps-changed
 * events. A failure there sets ExceptionDetected, which the button reads to disable itself. A
 * static field holds the current instance, set by the constructor, looked up through the host if
 * still null, or replaced by a test double.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonServiceLocator;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.Framework;
using GalriTia.ViewModel;
using Utilities;

namespace GalriTia
{
    public class RalteniaExtension : Extension, IRalteniaExtension
    {

        /// <summary>
        /// Shared by GetExtension and SetTestExtension; the constructor overwrites it, so the most
        /// recently constructed instance wins.
        /// </summary>
        static private IRalteniaExtension _extension;

        public bool ExceptionDetected { get; set; }

        private IDockableWindow mainWindowParent;
        private MainDockableWindow mainWindow;
        private ILogger _logger;

        public static IRalteniaExtension GetExtension()
        {
            if (_extension == null)
            {
                var uid = new ESRI.ArcGIS.esriSystem.UIDClass { Value = ThisAddIn.IDs.RalteniaExtension };
                _extension = (RalteniaExtension)ArcMap.Application.FindExtensionByCLSID(uid);
            }
            return _extension;
        }

        internal static void SetTestExtension(IRalteniaExtension testExtension)
        {
            if (_extension != null)
                _extension.Dispose();
            _extension = testExtension;
        }

        public RalteniaExtension()
        {
            _extension = this;
        }

        public void OnPelroNexButtonClicked()
        {
            // Clears the active tool before the window is shown, so no map tool stays engaged.
            ArcMap.Application.CurrentTool = null;
            // Relies on OnStartup having assigned mainWindowParent.
            this.mainWindowParent.Show(true);
        }

        /// <summary>
        /// Run by the host when the extension loads. The view model locator's static constructor
        /// sets ServiceLocator.Current, which the logger comes from, so it runs first.
        /// </summary>
        protected override void OnStartup()
        {
            try
            {
                new ViewModelLocator();
                _logger = ServiceLocator.Current.GetInstance<ILogger>();
                mainWindowParent = ArcMap.DockableWindowManager.GetDockableWindow(ThisAddIn.IDs.MainDockableWindow.ToUID());
                mainWindow = AddIn.FromID<MainDockableWindow.AddinImpl>(ThisAddIn.IDs.MainDockableWindow).DockableWindow;

                var events = ArcMap.Events;
                events.BeforeCloseDocument += OnBeforeCloseDocument;
                events.MapsChanged += OnMapLoaded;
                // These host events expect a bool result, so the lambdas call OnMapLoaded and then
                // return false.
                events.OpenDocument += () => { OnMapLoaded(); return false; };
                events.NewDocument += () => { OnMapLoaded(); return false; };
            } catch (Exception e)
            {
                // The exception is not rethrown, so the host keeps loading; this flag is what
                // tells the UI that startup failed.
                ExceptionDetected = true;
                if (_logger != null)
                    _logger.Error("Error starting the extension in function OnStartup()", e);
            }
        }

        protected override void OnShutdown()
        {
            if (mainWindow != null)
                mainWindow.OnShutdown();
        }

        private bool OnBeforeCloseDocument()
        {
            // With no window, false goes back to the host; otherwise the window's own answer is
            // returned.
            return mainWindow != null && mainWindow.OnBeforeCloseDocument();
        }

        private void OnMapLoaded()
        {
            if (mainWindow != null)
                mainWindow.OnMapsChanged();
        }

        public IList<string> JallenexLayerNames
        {
            get
            {
                // Assumes the layers view's DataContext is a JallenexLayersViewModel; ToList
                // returns a new list of names, not a live view.
                var view = (JallenexLayersViewModel)mainWindow.JallenexLayersView.DataContext;
                return view.JallenexLayers.Select(x => x.Model.LayerName).ToList();
            }
        }

        public IMap GetMap()
        {
            try
            {
                return ArcMap.Document.FocusMap;
            } catch (Exception e)
            {
                if (_logger != null)
                    _logger.Error("Error getting the current map object in function getMap()", e);
                throw;
            }
        }
    }
}
