// A stand-in for ArcMap and its ArcObjects libraries: the application framework
// (ESRI.ArcGIS.Framework) and the stand-in host application that loads the add-in.
using System;
using System.Collections.Generic;
using ESRI.ArcGIS.ArcMapUI;
using ESRI.ArcGIS.Desktop.AddIns;
using ESRI.ArcGIS.esriSystem;

namespace ESRI.ArcGIS.Framework
{
    public interface IDocument
    {
    }

    public interface ICommandItem
    {
    }

    public interface IApplication
    {
        IDocument Document { get; }
        ICommandItem CurrentTool { get; set; }
        IExtension FindExtensionByCLSID(UID extensionCLSID);
    }

    public interface IDockableWindow
    {
        void Show(bool Show);
        bool IsVisible();
    }

    public interface IDockableWindowManager
    {
        IDockableWindow GetDockableWindow(UID guid);
    }

    /// <summary>
    /// The stand-in host: one application with its current document, the add-in components it
    /// loaded by id (extensions, dockable windows) and the start-up objects it handed itself to.
    /// The application last handed to a start-up object (AddInEntryPoint.Load) is Current; the
    /// add-in framework and the geoprocessing tools work on it.
    /// </summary>
    public class HostApplication : IApplication, IMxApplication, IDockableWindowManager
    {
        #region Properties

        private readonly Dictionary<string, object> _components = new Dictionary<string, object>();
        private readonly Dictionary<string, DockableWindowFrame> _windows = new Dictionary<string, DockableWindowFrame>();
        internal readonly List<AddInEntryPoint> EntryPoints = new List<AddInEntryPoint>();

        public static HostApplication Current { get; set; }

        /// <summary>
        /// The open document; a new application opens an empty one holding one map.
        /// </summary>
        public MxDocumentClass Document { get; set; } = new MxDocumentClass();

        IDocument IApplication.Document => Document;

        public ICommandItem CurrentTool { get; set; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Loads an add-in extension under its id, as the host does at start-up: FindExtensionByCLSID
        /// and AddIn.FromID find it from then on, and its OnStartup runs.
        /// </summary>
        public void LoadExtension(string id, Extension extension)
        {
            extension.Name = id;
            _components[id] = extension;
            extension.Startup();
        }

        /// <summary>
        /// Registers an add-in dockable window under its id. Its child window is created (OnCreateChild)
        /// when GetDockableWindow first asks for it.
        /// </summary>
        public void RegisterDockableWindow(string id, DockableWindow window) => _components[id] = window;

        public IExtension FindExtensionByCLSID(UID extensionCLSID) => FindComponent(extensionCLSID) as IExtension;

        /// <summary>
        /// Null for an id no dockable window was registered under.
        /// </summary>
        public IDockableWindow GetDockableWindow(UID guid)
        {
            var window = FindComponent(guid) as DockableWindow;
            if (window == null)
                return null;

            DockableWindowFrame frame;
            if (!_windows.TryGetValue((string)guid.Value, out frame))
            {
                frame = new DockableWindowFrame(window);
                _windows[(string)guid.Value] = frame;
            }
            return frame;
        }

        /// <summary>
        /// Clicks a button as the user does: it runs OnClick.
        /// </summary>
        public void ClickButton(Button button) => button.Click();

        /// <summary>
        /// Lets a button update its state, as the host does periodically, and gives Enabled.
        /// </summary>
        public bool UpdateButton(Button button)
        {
            button.Update();
            return button.Enabled;
        }

        /// <summary>
        /// Closes the application: the extensions' OnShutdown, the components' Dispose and the
        /// start-up objects' Shutdown run.
        /// </summary>
        public void Shutdown()
        {
            foreach (var component in _components.Values)
            {
                var extension = component as Extension;
                if (extension != null)
                    extension.Shutdown();
                var window = component as IDisposable;
                if (window != null)
                    window.Dispose();
            }
            foreach (var entryPoint in EntryPoints)
                entryPoint.Unload();
            EntryPoints.Clear();
            if (Current == this)
                Current = null;
        }

        #endregion Public Methods

        #region Private Methods

        internal object FindComponent(UID id) => id == null ? null : FindComponent(id.Value as string);

        internal object FindComponent(string id)
        {
            object component;
            return id != null && _components.TryGetValue(id, out component) ? component : null;
        }

        #endregion Private Methods

        /// <summary>
        /// The host's frame round an add-in dockable window; creating it creates the window's child.
        /// </summary>
        private class DockableWindowFrame : IDockableWindow
        {
            private bool _visible;

            public DockableWindowFrame(DockableWindow window) => Handle = window.CreateChild();

            public IntPtr Handle { get; private set; }

            public void Show(bool Show) => _visible = Show;

            public bool IsVisible() => _visible;
        }
    }
}
