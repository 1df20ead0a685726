// A stand-in for ArcMap and its ArcObjects libraries: the add-in framework
// (ESRI.ArcGIS.Desktop.AddIns) that the add-in's button, extension, dockable window and start-up
// object derive from. The stand-in host (ESRI.ArcGIS.Framework.HostApplication) drives them.
using System;
using System.Linq;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;

namespace ESRI.ArcGIS.Desktop.AddIns
{
    /// <summary>
    /// The base of an add-in's start-up object, which the host hands its application when it loads
    /// the add-in.
    /// </summary>
    public abstract class AddInEntryPoint
    {
        protected abstract bool Initialize(object hook);
        protected abstract void Shutdown();

        /// <summary>
        /// The host's call on loading an add-in: hands the start-up object its application (the
        /// hook, or an array of hooks) and gives what Initialize gives. A stand-in host application
        /// among them becomes the current one.
        /// </summary>
        public static bool Load(AddInEntryPoint entryPoint, object hook)
        {
            var application = hook as HostApplication ?? (hook as object[] ?? new object[0]).OfType<HostApplication>().FirstOrDefault();
            if (application != null)
            {
                HostApplication.Current = application;
                application.EntryPoints.Add(entryPoint);
            }
            return entryPoint.Initialize(hook);
        }

        internal void Unload() => Shutdown();
    }

    public static class AddIn
    {
        /// <summary>
        /// The component the current host loaded under that id, or null.
        /// </summary>
        public static T FromID<T>(string id) where T : class
        {
            var application = HostApplication.Current;
            return application == null ? null : application.FindComponent(id) as T;
        }
    }

    public abstract class Button
    {
        public bool Enabled { get; set; } = true;

        protected virtual void OnClick()
        {
        }

        protected virtual void OnUpdate()
        {
        }

        internal void Click() => OnClick();

        internal void Update() => OnUpdate();
    }

    public abstract class Extension : IExtension, IDisposable
    {
        public string Name { get; internal set; }

        /// <summary>
        /// The extension holds nothing of the host's to release.
        /// </summary>
        public void Dispose()
        {
        }

        protected virtual void OnStartup()
        {
        }

        protected virtual void OnShutdown()
        {
        }

        internal void Startup() => OnStartup();

        internal void Shutdown() => OnShutdown();
    }

    public abstract class DockableWindow : IDisposable
    {
        /// <summary>
        /// Creates the window's content and gives its window handle.
        /// </summary>
        protected virtual IntPtr OnCreateChild() => IntPtr.Zero;

        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose() => Dispose(true);

        internal IntPtr CreateChild() => OnCreateChild();
    }
}
