using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace Nokia.SpamFilter.UI.Models
{
    /// <summary>
    /// Allowed-list entry, mirroring BlacklistNumber. Only IsSelected and CheckboxVisibility
    /// notify; DisplayName does not refresh when ContactName or Number changes.
    /// </summary>
    public class AllowedListNumber : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isSelected;

        /// <summary>
        /// The checkbox is hidden by default until a caller sets this property.
        /// </summary>
        private Visibility _checkboxVisibility = Visibility.Collapsed;

        /// <summary>
        /// Gets the number/name to display.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Shows the number itself when the contact name is null or empty.
                if (string.IsNullOrEmpty(ContactName))
                {
                    return Number;
                }
                else
                    return ContactName;
            }
        }

        /// <summary>
        /// Gets and sets whether the number is matched with a contact.
        /// </summary>
        public Visibility NumberVisibility { get; set; }

        /// <summary>
        /// Gets and sets the number to add to allowed list.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Gets and sets the contact name if itis existing in the contact information list.
        /// </summary>
        public string ContactName { get; set; }

        public string Margin
        {
            get
            {
                // A contact name containing this character shifts the row up with a -5 top margin.
                // Every other entry gets a top margin of 0.
                if (!string.IsNullOrEmpty(ContactName) && ContactName.Contains("\u0164"))
                {
                    return "2,-5, 10,6";
                }
                return "2, 0, 10, 6";
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                // Notifies even if the new value equals the old one.
                _isSelected = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
                }
            }
        }

        public Visibility CheckboxVisibility
        {
            get { return _checkboxVisibility; }
            set
            {
                _checkboxVisibility = value;
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs("CheckboxVisibility"));
                }
            }
        }
    }
}
