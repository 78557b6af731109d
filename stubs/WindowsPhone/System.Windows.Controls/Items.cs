// Stand-in for System.Windows.Controls.ItemsControl and ListBox: each item of Items or ItemsSource is realised
// at once into a container (its ItemTemplate's content in a ContentPresenter whose DataContext is the item);
// a source collection's change updates the containers.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Markup;

namespace System.Windows.Controls
{
    public sealed class ItemCollection : Collection<object>
    {
        private readonly Action _changed;

        internal ItemCollection(Action changed) { _changed = changed; }

        /// <summary>
        /// Adding to Items while ItemsSource is set is accepted here, and the added items are not
        /// shown, whereas the real ItemsControl throws InvalidOperationException.
        /// </summary>
        protected override void InsertItem(int index, object item) { base.InsertItem(index, item); _changed(); }
        protected override void SetItem(int index, object item) { base.SetItem(index, item); _changed(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); _changed(); }
        protected override void ClearItems() { base.ClearItems(); _changed(); }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control
    {
        private readonly ItemCollection _items;
        private readonly List<UIElement> _containers = new List<UIElement>();
        private IEnumerable _itemsSource;
        private DataTemplate _itemTemplate;

        public ItemsControl() { _items = new ItemCollection(RealizeItems); }

        public ItemCollection Items { get { return _items; } }

        public IEnumerable ItemsSource
        {
            get { return _itemsSource; }
            set
            {
                var old = _itemsSource as INotifyCollectionChanged;
                if (old != null) old.CollectionChanged -= SourceChanged;
                _itemsSource = value;
                var changed = value as INotifyCollectionChanged;
                if (changed != null) changed.CollectionChanged += SourceChanged;
                RealizeItems();
            }
        }

        public DataTemplate ItemTemplate
        {
            get { return _itemTemplate; }
            set { _itemTemplate = value; RealizeItems(); }
        }

        /// <summary>The items shown: ItemsSource when set, else Items.</summary>
        protected IEnumerable ItemsToShow { get { return _itemsSource ?? _items; } }

        /// <summary>The realised containers, in item order.</summary>
        protected internal IList<UIElement> Containers { get { return _containers.AsReadOnly(); } }

        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) { OnItemsChanged(e); }

        /// <summary>
        /// Called when the source collection changes: one item added or removed changes its own
        /// container where each item has one; anything else realises all items again.
        /// </summary>
        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            if (OneContainerPerItem && e.Action == NotifyCollectionChangedAction.Add && e.NewItems.Count == 1
                && e.NewStartingIndex >= 0 && e.NewStartingIndex <= _containers.Count)
            {
                var container = GetContainerForItem(e.NewItems[0], _itemTemplate);
                _containers.Insert(e.NewStartingIndex, container);
                AddLogicalChild(container);
            }
            else if (OneContainerPerItem && e.Action == NotifyCollectionChangedAction.Remove && e.OldItems.Count == 1
                && e.OldStartingIndex >= 0 && e.OldStartingIndex < _containers.Count)
            {
                var container = _containers[e.OldStartingIndex];
                _containers.RemoveAt(e.OldStartingIndex);
                RemoveLogicalChild(container);
            }
            else RealizeItems();
        }

        /// <summary>Whether the containers are one per shown item, in item order.</summary>
        protected virtual bool OneContainerPerItem { get { return true; } }

        /// <summary>Drops the containers and realises one per shown item with ItemTemplate (override to group).</summary>
        protected virtual void RealizeItems()
        {
            ClearContainers();
            foreach (var item in ItemsToShow.Cast<object>().ToList()) AddContainer(item, _itemTemplate);
        }

        protected void ClearContainers()
        {
            var old = _containers.ToList();
            _containers.Clear();
            foreach (var c in old) RemoveLogicalChild(c);
        }

        /// <summary>Realises one item with the template and appends its container as a child of this control.</summary>
        protected UIElement AddContainer(object item, DataTemplate template)
        {
            var container = GetContainerForItem(item, template);
            _containers.Add(container);
            AddLogicalChild(container);
            return container;
        }

        /// <summary>An item that is an element is its own container; any other one gets a ContentPresenter.</summary>
        protected virtual UIElement GetContainerForItem(object item, DataTemplate template)
        {
            var element = item as UIElement;
            if (element != null && template == null) return element;
            return new ContentPresenter { Content = item, ContentTemplate = template };
        }

        public DependencyObject ContainerFromIndex(int index)
        {
            // In this stub every shown item gets a container as soon as it is shown. The real
            // ListBox virtualises its items, so there this gives null for items that are not
            // realised on screen.
            return index >= 0 && index < _containers.Count ? _containers[index] : null;
        }

        public DependencyObject ContainerFromItem(object item)
        {
            return _containers.FirstOrDefault(c => ReferenceEquals(c, item) || (c is ContentPresenter && Equals(((ContentPresenter)c).Content, item)));
        }

        protected internal override IEnumerable<UIElement> VisualChildren()
        {
            return TemplateRoot != null ? new[] { TemplateRoot } : (IEnumerable<UIElement>)_containers;
        }
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems; AddedItems = addedItems;
        }
        public IList RemovedItems { get; private set; }
        public IList AddedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>A list with one selected item; a tap on an item's container selects it.</summary>
    public class ListBox : ItemsControl
    {
        private int _selectedIndex = -1;

        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                var items = ItemsToShow.Cast<object>().ToList();
                if (value < -1 || value >= items.Count) throw new ArgumentOutOfRangeException("value");
                if (value == _selectedIndex) return;
                object old = SelectedItem;
                _selectedIndex = value;
                OnPropertyChangedForBinding("SelectedIndex");
                OnPropertyChangedForBinding("SelectedItem");
                OnSelectionChanged(new SelectionChangedEventArgs(old == null ? new object[0] : new[] { old },
                    value < 0 ? new object[0] : new[] { items[value] }) { OriginalSource = this });
            }
        }

        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            var h = SelectionChanged;
            if (h != null) h(this, e);
        }

        public object SelectedItem
        {
            get
            {
                var items = ItemsToShow.Cast<object>().ToList();
                return _selectedIndex >= 0 && _selectedIndex < items.Count ? items[_selectedIndex] : null;
            }
            set { SelectedIndex = ItemsToShow.Cast<object>().ToList().IndexOf(value); }
        }

        public event SelectionChangedEventHandler SelectionChanged;

        protected override void RealizeItems()
        {
            base.RealizeItems();
            // Selection is kept only as an index. Items inserted or removed before it shift it
            // onto another item, and this reset raises neither SelectionChanged nor a property
            // change. The real ListBox keeps the selected item and raises SelectionChanged when
            // that item is removed.
            if (_selectedIndex >= ItemsToShow.Cast<object>().Count()) _selectedIndex = -1;
        }

        protected override UIElement GetContainerForItem(object item, DataTemplate template)
        {
            // The container here is a ContentPresenter or the item itself, whereas the real
            // ListBox wraps each item in a ListBoxItem, so ContainerFromIndex here never returns a
            // ListBoxItem.
            var container = base.GetContainerForItem(item, template);
            container.Tap += (s, e) => SelectedItem = item;
            return container;
        }
    }
}
