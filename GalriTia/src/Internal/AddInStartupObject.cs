using System.Collections.Generic;
using ESRI.ArcGIS.Desktop.AddIns;

namespace GalriTia.Internal
{
    /// <summary>
    /// The add-in's start-up object. The host initializes it with its application when it loads
    /// the add-in; the add-in's parts ask it for that hook through GetHook.
    /// </summary>
    internal sealed class AddInStartupObject : AddInEntryPoint
    {
        /// <summary>
        /// The object the host last initialized; null before loading and after shutdown.
        /// </summary>
        private static AddInStartupObject _instance;

        private readonly List<object> _hooks = new List<object>();

        public AddInStartupObject()
        {
        }

        /// <summary>
        /// Returns the first hook the host gave that is a T, or null when there is none or the
        /// add-in has not been loaded.
        /// </summary>
        internal static T GetHook<T>() where T : class
        {
            var instance = _instance;
            if (instance == null)
            {
                return null;
            }

            foreach (var hook in instance._hooks)
            {
                var typedHook = hook as T;
                if (typedHook != null)
                {
                    return typedHook;
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps the hook, or each hook of an array of hooks, for GetHook.
        /// </summary>
        protected override bool Initialize(object hook)
        {
            var hooks = hook as object[];
            if (hooks != null)
            {
                _hooks.AddRange(hooks);
            }
            else
            {
                _hooks.Add(hook);
            }

            _instance = this;
            return true;
        }

        protected override void Shutdown()
        {
            _hooks.Clear();
            if (_instance == this)
            {
                _instance = null;
            }
        }
    }
}
