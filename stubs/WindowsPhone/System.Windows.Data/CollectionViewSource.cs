// Stand-in for System.Windows.Data.CollectionViewSource and System.ComponentModel.ICollectionView (Silverlight's
// System.Windows.dll): a filtered view over a source collection with a current-item cursor.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;

namespace System.ComponentModel
{
    /// <summary>
    /// Unlike the real ICollectionView, this interface has no sorting or grouping members
    /// (SortDescriptions, GroupDescriptions, CanSort, CanGroup) and no CurrentChanging event.
    /// </summary>
    public interface ICollectionView : IEnumerable, INotifyCollectionChanged
    {
        IEnumerable SourceCollection { get; }
        Predicate<object> Filter { get; set; }
        bool CanFilter { get; }
        bool IsEmpty { get; }
        object CurrentItem { get; }
        int CurrentPosition { get; }
        bool IsCurrentAfterLast { get; }
        bool IsCurrentBeforeFirst { get; }
        event EventHandler CurrentChanged;
        bool Contains(object item);
        void Refresh();
        bool MoveCurrentTo(object item);
        bool MoveCurrentToFirst();
        bool MoveCurrentToLast();
        bool MoveCurrentToNext();
        bool MoveCurrentToPrevious();
        bool MoveCurrentToPosition(int position);
    }
}

namespace System.Windows.Data
{
    /// <summary>
    /// Unlike the real CollectionViewSource, this stub has no Filter event and no SortDescriptions.
    /// A view is filtered only through its own Filter predicate.
    /// </summary>
    public class CollectionViewSource : DependencyObject
    {
        private object _source;

        /// <summary>Null until Source is set.</summary>
        public ICollectionView View { get; private set; }

        public object Source
        {
            get { return _source; }
            set
            {
                _source = value;
                var enumerable = value as IEnumerable;
                View = enumerable == null ? null : new CollectionView(enumerable);
            }
        }
    }

    internal sealed class CollectionView : ICollectionView
    {
        private readonly IEnumerable _source;
        private List<object> _items = new List<object>();
        private Predicate<object> _filter;
        private int _position = -1;

        public CollectionView(IEnumerable source)
        {
            _source = source;
            var changed = source as INotifyCollectionChanged;
            if (changed != null) changed.CollectionChanged += (s, e) => Refresh();
            Rebuild();
            _position = _items.Count > 0 ? 0 : -1;
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;
        public event EventHandler CurrentChanged;

        public IEnumerable SourceCollection { get { return _source; } }
        public bool CanFilter { get { return true; } }

        public Predicate<object> Filter
        {
            get { return _filter; }
            set { _filter = value; Refresh(); }
        }

        private void Rebuild()
        {
            _items = _source.Cast<object>().Where(o => _filter == null || _filter(o)).ToList();
        }

        public void Refresh()
        {
            object current = CurrentItem;
            Rebuild();
            int i = current == null ? -1 : _items.IndexOf(current);
            _position = i >= 0 ? i : (_items.Count > 0 ? 0 : -1);
            var h = CollectionChanged;
            if (h != null) h(this, new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        public bool IsEmpty { get { return _items.Count == 0; } }
        public object CurrentItem { get { return _position >= 0 && _position < _items.Count ? _items[_position] : null; } }
        public int CurrentPosition { get { return _position; } }
        public bool IsCurrentAfterLast { get { return _items.Count == 0 || _position >= _items.Count; } }
        public bool IsCurrentBeforeFirst { get { return _items.Count == 0 || _position < 0; } }
        public bool Contains(object item) { return _items.Contains(item); }

        public bool MoveCurrentToPosition(int position)
        {
            // Positions below -1 or above the count are clamped here. For example, with 3 items, 7
            // becomes 3 (after last) and -5 becomes -1. The real collection views throw
            // ArgumentOutOfRangeException for such positions.
            _position = Math.Max(-1, Math.Min(position, _items.Count));
            var h = CurrentChanged;
            if (h != null) h(this, EventArgs.Empty);
            return CurrentItem != null || (_position >= 0 && _position < _items.Count);
        }

        public bool MoveCurrentTo(object item) { return MoveCurrentToPosition(_items.IndexOf(item)); }
        public bool MoveCurrentToFirst() { return MoveCurrentToPosition(0); }
        public bool MoveCurrentToLast() { return MoveCurrentToPosition(_items.Count - 1); }
        public bool MoveCurrentToNext() { return _position < _items.Count && MoveCurrentToPosition(_position + 1); }
        public bool MoveCurrentToPrevious() { return _position >= 0 && MoveCurrentToPosition(_position - 1); }

        public IEnumerator GetEnumerator() { return _items.GetEnumerator(); }
    }
}
