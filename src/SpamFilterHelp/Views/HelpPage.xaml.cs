/*
 * Help page that loads its XAML and binds to itself as its own data context.
 */
using Microsoft.Phone.Controls;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace SpamFilterHelp.Views
{
	public partial class HelpPage : PhoneApplicationPage
	{
		public HelpPage()
		{
			this.InitializeComponent();
			base.DataContext = this;
			string fullName = Assembly.GetExecutingAssembly().FullName;
		}
	}
}
