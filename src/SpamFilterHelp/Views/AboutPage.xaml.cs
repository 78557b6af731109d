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

            // The version number from the full name ("Name, Version=x.x.x.x, Culture=..., PublicKeyToken=...").
            string fullname = Assembly.GetExecutingAssembly().FullName;
            txtVersion.Text = fullname.Split('=')[1].Split(',')[0];
        }
    }
}
