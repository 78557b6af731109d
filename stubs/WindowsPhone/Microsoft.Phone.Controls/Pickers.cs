// Stand-in for the phone toolkit's ListPicker, TimePicker (DateTimePickerBase) and PerformanceProgressBar:
// a picker shows its items and a tap on one selects it; a change updates two-way bindings and raises its event.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Microsoft.Phone.Controls
{
    /// <summary>A list picker: like a list box whose first item is selected as soon as it has items.</summary>
    public class ListPicker : ListBox
    {
        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register("SelectedIndex", typeof(int), typeof(ListPicker), null);
        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register("SelectedItem", typeof(object), typeof(ListPicker), null);

        public object Header { get; set; }
        public object FullModeHeader { get; set; }
        public DataTemplate FullModeItemTemplate { get; set; }

        private SelectionChangedEventArgs _deferred;

        /// <summary>Until the picker is loaded (its template applied) a selection is only kept; Loaded raises it.</summary>
        public ListPicker()
        {
            Loaded += (s, e) => { var d = _deferred; _deferred = null; if (d != null) base.OnSelectionChanged(d); };
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (IsLoaded) base.OnSelectionChanged(e); else _deferred = e;
        }

        protected override void RealizeItems()
        {
            base.RealizeItems();
            if (SelectedIndex < 0 && ItemsToShow.GetEnumerator().MoveNext()) SelectedIndex = 0;
        }
    }

    public class DateTimeValueChangedEventArgs : EventArgs
    {
        public DateTimeValueChangedEventArgs(DateTime? oldDateTime, DateTime? newDateTime)
        {
            OldDateTime = oldDateTime; NewDateTime = newDateTime;
        }
        public DateTime? OldDateTime { get; private set; }
        public DateTime? NewDateTime { get; private set; }
    }

    public class DateTimePickerBase : Control
    {
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(DateTime?), typeof(DateTimePickerBase), null);

        private DateTime? _value = DateTime.Now;

        public object Header { get; set; }
        public string ValueStringFormat { get; set; }

        /// <summary>A change updates a two-way binding, then raises ValueChanged.</summary>
        public DateTime? Value
        {
            get { return _value; }
            set
            {
                if (_value == value) return;
                var old = _value;
                _value = value;
                OnPropertyChangedForBinding("Value");
                var h = ValueChanged;
                if (h != null) h(this, new DateTimeValueChangedEventArgs(old, value));
            }
        }

        public string ValueString
        {
            get { return _value.HasValue ? _value.Value.ToString(ValueStringFormat ?? "t") : string.Empty; }
        }

        public event EventHandler<DateTimeValueChangedEventArgs> ValueChanged;
    }

    public class TimePicker : DateTimePickerBase { }

    public class PerformanceProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }
}
