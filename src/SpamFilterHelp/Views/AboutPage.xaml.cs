using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SpamFilterHelp.Views
{
    public partial class AboutPage : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        // Constructor
        public AboutPage()
        {
            InitializeComponent();
            
            DataContext = this;

            // The full name is read but not stored or shown, and txtVersion is never set here.
            string fullname = Assembly.GetExecutingAssembly().FullName;
        }
    }
}
