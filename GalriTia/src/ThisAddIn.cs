/*
 * Holds the add-in's identifying values and control ID strings, plus a static ArcMap accessor.
 * That accessor lazily fetches the application from the add-in hook and derives the document,
 * dockable window manager and document events from it by casting. The ToUID extension turns an ID
 * string, such as those in IDs, into a COM UID for framework lookups.
 */
using System;
using ESRI.ArcGIS.esriSystem;
using ESRI.ArcGIS.Framework;
using ESRI.ArcGIS.ArcMapUI;

namespace GalriTia
{
    static class ThisAddIn
    {
        internal static string Name => "Jallenex Connect Uploader";
        internal static string AddInID => "{074e7557-d021-4201-8468-2bbac2de9bca}";
        internal static string Company => "Jallenex International Corp.";
        internal static string Version => "1.2.7.0";
        internal static string Description => "Tools to upload your GIS layer data to Jallenex Connect.";
        internal static string Author => "Jallenex";
        internal static string Date => "6/5/2015";

        internal class IDs
        {
            // Define internal ID variables of controls (Button, Combobox and Editbox) here.
            internal static string PelroNexButton => "Jallenex_International_Corp_GalriTia_PelroNexButton";
            internal static string RalteniaExtension => "Jallenex_International_Corp_GalriTia_RalteniaExtension";
            internal static string MainDockableWindow => "Jallenex_International_Corp_GalriTia_MainDockableWindow";
        }

        /// <summary>
        /// Extension method, so a call such as IDs.MainDockableWindow.ToUID() supplies the UID a
        /// framework lookup expects.
        /// </summary>
        internal static UID ToUID(this string id)
        {
            var uid = new UIDClass();
            uid.Value = id;
            return uid;
        }
    }

    static class ArcMap
    {
        private static IApplication s_app;
        private static IDocumentEvents_Event s_docEvent;

        public static IApplication Application
        {
            get
            {
                // Cached once the hook returns non-null; while it returns null, every read asks
                // again.
                if (s_app == null)
                    s_app = Internal.AddInStartupObject.GetHook<IMxApplication>() as IApplication;

                return s_app;
            }
        }

        public static IMxDocument Document
        {
            get
            {
                // Re-read on each access, so it follows the document ArcMap has open now; null
                // without an application or when the document is not an ArcMap document.
                if (Application != null)
                    return Application.Document as IMxDocument;

                return null;
            }
        }

        public static IMxApplication ThisApplication
        {
            get
            {
                return Application as IMxApplication;
            }
        }

        public static IDockableWindowManager DockableWindowManager
        {
            get
            {
                return Application as IDockableWindowManager;
            }
        }

        public static IDocumentEvents_Event Events
        {
            get
            {
                // The cast is repeated and the field overwritten on each get, so handlers attached
                // to one result belong to the document that was open at that time.
                s_docEvent = Document as IDocumentEvents_Event;
                return s_docEvent;
            }
        }
    }

}
