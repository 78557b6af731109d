/*
 * Holds one contact's first name, phone numbers, id and checked state, and raises PropertyChanged
 * when IsChecked is set so bound views can refresh.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Nokia.SpamFilter.UI.Models
{
    public class ContactInfo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName)
        {
            // The handler is copied to a local first, so a subscriber removed between the null
            // check and the call cannot cause a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public ContactInfo() {}

        public ContactInfo(string firstname, List<string> phonenumber, string id, bool ischeck)
        {
            this.FirstName = firstname;

            this.PhoneNumber = phonenumber;

            this.Id = id;

            this.IsChecked = ischeck;
        }

        public string FirstName { get; set; }

        public List<string> PhoneNumber { get; set; }

        public string Id { get; set; }

        private bool ischecked;

        public bool IsChecked
        {
            get { return ischecked; }
            // Raises the change notification on every set, even when the value is unchanged.
            set 
            { 
                ischecked = value;
                NotifyPropertyChanged("IsChecked");
            }
        }
    }

}
