using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace Nokia.SpamFilter.UI.Views
{
    public partial class PhoneNumberAttributionPage : BasePhoneApplicationPage
    {
        /// <summary>
        /// Set after a rotation so that the next layout pass moves focus back to the number box;
        /// cleared before focusing so it happens only once per rotation.
        /// </summary>
        private bool _refocusTextBoxNumber;

        public PhoneNumberAttributionPage()
        {
            InitializeComponent();

            TextBoxNumber.TextChanged += TextBoxNumberTextChanged;

            Loaded += PhoneNumberAttributionPageLoaded;

            OrientationChanged += PhoneNumberAttributionPageOrientationChanged;

            //Build application bar
            BuildApplicationBar();

            // Hooked after the constructor's other wiring; the handler does nothing until an
            // orientation change sets the flag.
            LayoutUpdated += PhoneNumberAttributionPageLayoutUpdated;
        }

        #region Private methods
        
        /// <summary>
        /// Hide notes
        /// </summary>
        private void HideNotes()
        {
            TextBlockNotes.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Show notes
        /// </summary>
        private void ShowNotes()
        {
            TextBlockNotes.Visibility = Visibility.Visible;
        }
 
        /// <summary>
        /// This function to fix bug#8674.
        /// </summary>
        private void PhoneNumberAttributionPageLayoutUpdated(object sender, EventArgs e)
        {
            if (_refocusTextBoxNumber)
            {
                // Cleared first, because LayoutUpdated fires on every layout pass and Focus can
                // itself cause another pass.
                _refocusTextBoxNumber = false;
                TextBoxNumber.Focus();
            }
        }

        /// <summary>
        /// This function to fix bug#8674.
        /// </summary>
        private void PhoneNumberAttributionPageOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            // Toggling IsEnabled off and on in one step resets the text box's state after
            // rotation; focus is restored later, in LayoutUpdated, once layout has settled.
            TextBoxNumber.IsEnabled = false;
            TextBoxNumber.IsEnabled = true;
            _refocusTextBoxNumber = true;
        }

        #endregion
    
        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            Show();
        }

        #region UI change handle methods

        /// <summary>
        /// Set keyboard focus to TextBoxNumber
        /// </summary>
        private void PhoneNumberAttributionPageLoaded(object sender, RoutedEventArgs e)
        {
            TextBoxNumber.Focus();
        }

        /// <summary>
        /// Set controls Visibility or status according to the content of
        /// searching text box
        /// </summary>
        private void TextBoxNumberTextChanged(object sender, TextChangedEventArgs e)
        {
            // Spaces anywhere are removed, not only at the ends, so "86 10" and "8610" count as
            // the same entry and a box holding only spaces counts as empty.
            string textFromTextBox = TextBoxNumber.Text.Trim().Replace(" ", string.Empty);
            if (ApplicationBar != null)
            {
                // Assumes the search button is the first application bar button, as
                // BuildApplicationBar adds it.
                ApplicationBarIconButton searchIcon = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                if (searchIcon != null)
                {
                    if (string.IsNullOrEmpty(textFromTextBox))
                    {
                        searchIcon.IsEnabled = false;
                    }
                    else
                    {
                        searchIcon.IsEnabled = true;
                    }
                }

            }

            // Any edit clears the previous result and shows the notes again, so a shown location
            // always matches the number that was searched.
            TextBlockResult.Text = string.Empty;
            ShowNotes();
            StackPanelResult.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Show UI elements
        /// </summary>
        private void Show()
        {
            // Normalised as in TextChanged, so a box holding only spaces leaves the button disabled.
            UpdateApplicationBarSearchButton(!string.IsNullOrEmpty(TextBoxNumber.Text.Trim().Replace(" ", string.Empty)));
        }

        #endregion

        #region Application Bar

        /// <summary>
        /// Search area from the telephone number,then show
        /// </summary>
        private void SearchButtonClick(object sender, EventArgs e)
        {
            // Normalised the same way as in TextBoxNumberTextChanged.
            string textFromTextBox = TextBoxNumber.Text.Trim().Replace(" ", string.Empty);

            // Take special handling of number 86*
            if (textFromTextBox.StartsWith("86"))
            {
                // A number typed as "8610..." is looked up as "+8610...", so the lookup receives
                // it with an explicit plus prefix.
                textFromTextBox = "+" + textFromTextBox;
            }

            // Query location from number
            if (!string.IsNullOrEmpty(textFromTextBox))
            {
                // The lookup result is shown as returned, with no check for null or empty.
                TextBlockResult.Text = AppData.GetLocation(textFromTextBox);
                StackPanelResult.Visibility = Visibility.Visible;
            }
            else
            {
                TextBlockResult.Text = string.Empty;
                StackPanelResult.Visibility = Visibility.Collapsed;
            }

            // Workaround to refresh UI template after an update in a TextBox binding
            TextBoxNumber.Visibility = Visibility.Collapsed;
            // Collapsing and then showing the text box again forces its template to refresh.
            TextBoxNumber.Visibility = Visibility.Visible;

            // Notes are hidden whenever a search runs, even when the result panel stays collapsed.
            HideNotes();
        }

        /// <summary>
        /// Build icon button(actually only search button now)
        /// </summary>
        private void BuildApplicationBar()
        {
            ApplicationBarIconButton search = SearchButton;
            search.Click += SearchButtonClick;
            // This must stay the first button, because other methods read it as Buttons[0].
            ApplicationBar.Buttons.Add(search);
        }

        /// <summary>
        /// Set Application search button whether can be used
        /// </summary>
        /// <param name="enable">Search text box whether empty</param>
        private void UpdateApplicationBarSearchButton(bool enable)
        {
            if (ApplicationBar != null)
            {
                ApplicationBarIconButton search = ApplicationBar.Buttons[0] as ApplicationBarIconButton;
                if (search != null)
                {
                    search.IsEnabled = enable;
                }
            }
        }
        #endregion
    }
}
