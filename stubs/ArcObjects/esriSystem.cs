// A stand-in for ArcMap and its ArcObjects libraries: the system types (ESRI.ArcGIS.esriSystem).
// Only what the add-in and its host need.
using System.Collections.Generic;

namespace ESRI.ArcGIS.esriSystem
{
    /// <summary>
    /// Identifies a component (extension, dockable window, label engine) by its id string.
    /// </summary>
    public interface IUID
    {
        object Value { get; set; }
    }

    public interface UID : IUID
    {
    }

    public class UIDClass : UID
    {
        public object Value { get; set; }
    }

    public interface IExtension
    {
        string Name { get; }
    }

    public interface ITrackCancel
    {
    }

    public interface ILongArray
    {
    }

    public enum esriJobStatus
    {
        esriJobNew,
        esriJobSubmitted,
        esriJobWaiting,
        esriJobExecuting,
        esriJobSucceeded,
        esriJobFailed,
        esriJobTimedOut,
        esriJobCancelling,
        esriJobCancelled,
        esriJobDeleting,
        esriJobDeleted
    }

    /// <summary>
    /// An unordered set read through a cursor: Reset, then Next until it gives null.
    /// </summary>
    public interface ISet
    {
        int Count { get; }
        void Add(object unk);
        void Reset();
        object Next();
    }

    public class SetClass : ISet
    {
        private readonly List<object> _items = new List<object>();
        private int _cursor;

        public int Count => _items.Count;

        public void Add(object unk)
        {
            if (!_items.Contains(unk))
                _items.Add(unk);
        }

        public void Reset() => _cursor = 0;

        public object Next() => _cursor < _items.Count ? _items[_cursor++] : null;
    }
}
