using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;

namespace Nokia.SpamFilter.UI.Models
{
    /// <summary>
    /// Block-list entry. IsSelected and CheckboxVisibility raise change notification; Number,
    /// ContactName, NumberVisibility and DisplayName do not.
    /// </summary>
    public class BlacklistNumber: INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        private bool _isSelected;

        /// <summary>
        /// The checkbox starts hidden and stays so until a caller sets this property.
        /// </summary>
        private Visibility _checkboxVisibility = Visibility.Collapsed;

        /// <summary>
        /// Gets the number/name to display.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Falls back to the raw number when no contact name matched. A null or empty name
                // both count as none.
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
        /// Gets and sets the number to add to black list.
        /// </summary>
        public string Number { get; set; }

        /// <summary>
        /// Gets and sets the contact name if itis existing in the contact information list.
        /// </summary>
        public string ContactName { get; set; }

        public string Margin
        {
            get { 
                // Names containing this character get a -5 top margin instead of 0. The left,
                // right and bottom values stay 2, 10 and 6.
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
                // Raises the event on every set, even when the value is unchanged.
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
