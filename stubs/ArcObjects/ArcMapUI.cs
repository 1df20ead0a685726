// A stand-in for ArcMap and its ArcObjects libraries: the map document and its events
// (ESRI.ArcGIS.ArcMapUI). Only what the add-in and its host need.
using System;
using ESRI.ArcGIS.Carto;
using ESRI.ArcGIS.Framework;

namespace ESRI.ArcGIS.ArcMapUI
{
    public interface IMxApplication
    {
    }

    public interface IMxDocument
    {
        IMap FocusMap { get; set; }
        IMaps Maps { get; }
    }

    public delegate void IDocumentEvents_ActiveViewChangedEventHandler();
    public delegate void IDocumentEvents_MapsChangedEventHandler();
    public delegate bool IDocumentEvents_NewDocumentEventHandler();
    public delegate bool IDocumentEvents_OpenDocumentEventHandler();
    public delegate bool IDocumentEvents_BeforeCloseDocumentEventHandler();
    public delegate bool IDocumentEvents_CloseDocumentEventHandler();

    public interface IDocumentEvents_Event
    {
        event IDocumentEvents_ActiveViewChangedEventHandler ActiveViewChanged;
        event IDocumentEvents_MapsChangedEventHandler MapsChanged;
        event IDocumentEvents_NewDocumentEventHandler NewDocument;
        event IDocumentEvents_OpenDocumentEventHandler OpenDocument;
        event IDocumentEvents_BeforeCloseDocumentEventHandler BeforeCloseDocument;
        event IDocumentEvents_CloseDocumentEventHandler CloseDocument;
    }

    /// <summary>
    /// A map document: its maps (a new one holds one empty map, "Layers", which has the focus) and
    /// its events, which the host fires through the Fire methods. A handler of a bool event that
    /// returns true marks the event handled (for BeforeCloseDocument: the close is cancelled); the
    /// Fire method gives whether any handler did.
    /// </summary>
    public class MxDocumentClass : IDocument, IMxDocument, IDocumentEvents_Event
    {
        private readonly MapsClass _maps = new MapsClass();

        public MxDocumentClass()
        {
            FocusMap = new MapClass();
            _maps.Add(FocusMap);
        }

        public IMap FocusMap { get; set; }

        public IMaps Maps => _maps;

        public event IDocumentEvents_ActiveViewChangedEventHandler ActiveViewChanged;
        public event IDocumentEvents_MapsChangedEventHandler MapsChanged;
        public event IDocumentEvents_NewDocumentEventHandler NewDocument;
        public event IDocumentEvents_OpenDocumentEventHandler OpenDocument;
        public event IDocumentEvents_BeforeCloseDocumentEventHandler BeforeCloseDocument;
        public event IDocumentEvents_CloseDocumentEventHandler CloseDocument;

        public void FireActiveViewChanged()
        {
            if (ActiveViewChanged != null)
                ActiveViewChanged();
        }

        public void FireMapsChanged()
        {
            if (MapsChanged != null)
                MapsChanged();
        }

        public bool FireNewDocument() => Fire(NewDocument, handler => handler());

        public bool FireOpenDocument() => Fire(OpenDocument, handler => handler());

        public bool FireBeforeCloseDocument() => Fire(BeforeCloseDocument, handler => handler());

        public bool FireCloseDocument() => Fire(CloseDocument, handler => handler());

        private static bool Fire<T>(T handlers, Func<T, bool> invoke) where T : Delegate
        {
            var handled = false;
            if (handlers != null)
            {
                foreach (T handler in handlers.GetInvocationList())
                    handled |= invoke(handler);
            }
            return handled;
        }
    }
}
