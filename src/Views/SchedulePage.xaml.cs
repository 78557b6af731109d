/*
 * Edits a blocking schedule. The mode picker switches between the time-range controls and a
 * text-mode warning. Save writes the picker values to their bindings and asks the settings view
 * model to process them before going back, while Cancel only goes back.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Nokia.SpamFilter.UI.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Nokia.SpamFilter.UI.Views
{
    public partial class SchedulePage : BasePhoneApplicationPage
    {
        public SchedulePage()
        {
            InitializeComponent();
            BuildApplicationBar();
        }

        void BuildApplicationBar()
        {
            // set new text
            ((ApplicationBarIconButton)this.ApplicationBar.Buttons[0]).Text = "Allowlist_Removed";
            ((ApplicationBarIconButton)this.ApplicationBar.Buttons[1]).Text = "Allowlist_Removed";
        }

        /// <summary>
        /// Writes each picker's current value to its binding source before ProcessChanges runs, so
        /// the edited values are in place when they are processed. Cancel skips both steps.
        /// </summary>
        private void SaveButton_Click(Object sender, EventArgs e)
        {
            // Update the binding source
            ModePicker.GetBindingExpression(ListPicker.SelectedIndexProperty).UpdateSource();
            FromTimePicker.GetBindingExpression(DateTimePickerBase.ValueProperty).UpdateSource();
            ToTimePicker.GetBindingExpression(DateTimePickerBase.ValueProperty).UpdateSource();
            RecurrencePicker.GetBindingExpression(ListPicker.SelectedIndexProperty).UpdateSource();

            // Taken from the application-level Locator resource rather than from this page's
            // DataContext.
            var settingsViewmodel = (Application.Current.Resources["Locator"] as ViewModelLocator).SettingsViewModel;
            settingsViewmodel.ProcessChanges();

            // Navigate back
            NavigationService.GoBack();
        }

        private void CancelButton_Click(Object sender, EventArgs e)
        {
            // Navigate back
            NavigationService.GoBack();
        }

        /// <summary>
        /// Index 0 shows the from, to and recurrence pickers and hides TextModeWarning, and every
        /// other index reverses this. The sender must be a ListPicker.
        /// </summary>
        private void ModePicker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if ((sender as ListPicker).SelectedIndex == 0)
            {
                FromTimePicker.Visibility = System.Windows.Visibility.Visible;
                ToTimePicker.Visibility = System.Windows.Visibility.Visible;
                RecurrencePicker.Visibility = System.Windows.Visibility.Visible;
                TextModeWarning.Visibility = System.Windows.Visibility.Collapsed;
            }
            else
            {
                FromTimePicker.Visibility = System.Windows.Visibility.Collapsed;
                ToTimePicker.Visibility = System.Windows.Visibility.Collapsed;
                RecurrencePicker.Visibility = System.Windows.Visibility.Collapsed;
                TextModeWarning.Visibility = System.Windows.Visibility.Visible;
            }
        }
    }
}
