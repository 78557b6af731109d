/*
 * Shows a privacy notice that must be accepted before the app goes on; Cancel and the Back key
 * both terminate the application. OnNavigatedTo records an optional exit-app value from the query
 * string, and the Accept handler reads it to choose where to go. Accepting saves the
 * FirstLunchCompleted setting as true. It then either goes back to the previous page or opens the
 * main page with a flag saying the notice has been read. The note text is chosen at construction
 * from the spam filter feature list.
 */
using System;
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Navigation;
using Nokia.SpamFilter.UI.Utils;
using SettingItem = Nokia.SpamFilter.DataAccess.Setting.SettingItem;
using System.Collections.Generic;
using LocResource = Nokia.SpamFilter.UI.Resources;
using Nokia.SpamFilter.UI.Resources;

namespace Nokia.SpamFilter.UI.Views
{
    /// <summary>
    /// Privacy page
    /// </summary>
    public partial class PrivacyPage : PhoneApplicationPage
    {
        #region private variable
        /// <summary>
        /// Set on every navigation and compared in ButtonAcceptTap; it stays empty when the query
        /// string has no exit-app key.
        /// </summary>
        private string ExitAppValue;
        #endregion

        // Constructor
        public PrivacyPage() 
        {
            InitializeComponent();

            ButtonAccept.Tap += ButtonAcceptTap;
            ButtonCancel.Tap += ButtonCancelTap;

            BackKeyPress += PrivacyPageBackKeyPress;

            // The note is picked once here, so the feature check runs only when the page is
            // created.
            NoteSet();

            LocalizationHelper.GenerateParagraphContent(startingApp_paragraph);
        }
        
        /// <summary>
        /// Use parameters from another.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Reset first so a value from an earlier visit cannot decide Accept when the new query
            // string lacks the key.
            this.ExitAppValue = string.Empty;

            if (this.NavigationContext.QueryString.ContainsKey(SpamFilterConstants.ExitAppKey))
            {
                try
                {
                    this.ExitAppValue = this.NavigationContext.QueryString[SpamFilterConstants.ExitAppKey];
                }
                catch 
                {
                    //Do nothing.
                }

            }
        }
        
        /// <summary>
        /// Set note content with different value according to spam filter feature list.
        /// </summary>
        private void NoteSet()
        {
            // CallerLocation unsupported gives PrivacyPage_Row_Note1; supported gives
            // PrivacyPage_Note1.
            if (!SpamFilterFeatureManager.IsFeatureSupported(SpamFilterFeature.CallerLocation))
            {
                TextblockPrivacyNote.Text = LocResource.Resources.PrivacyPage_Row_Note1;
            }
            else
            {
                TextblockPrivacyNote.Text = LocResource.Resources.PrivacyPage_Note1;
            }
        }

        /// <summary>
        /// If press the key 'back'.
        /// </summary>
        private void PrivacyPageBackKeyPress(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Back ends the app rather than returning, so the only ways off this page are
            // accepting or quitting.
            Application.Current.Terminate();
        }
        
        /// <summary>
        /// If press button "Accept",  and save the status
        /// </summary>
        private void ButtonAcceptTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            // Names and values are parallel lists matched by index, here FirstLunchCompleted
            // paired with true.
            List<SettingItem> itemNames = new List<SettingItem>();
            itemNames.Add(SettingItem.FirstLunchCompleted);

            List<object> itemValues = new List<object>();
            itemValues.Add(true);

            AppData.StorageAccessor.SetAllSettings(itemNames, itemValues);

            // With the exit-app value the page returns to its caller and clears the query string;
            // otherwise it opens the main page with a query such as
            // MainPagePath?<ParamPrivacyHasBeenRead>=true.
            if (ExitAppValue == SpamFilterConstants.ExitAppValue)
            {
                this.NavigationService.GoBack();
                this.NavigationContext.QueryString.Clear();
            }
            else
            {
                this.NavigationService.Navigate(new Uri(string.Format("{0}?{1}={2}", ViewPaths.MainPagePath, MainPage.ParamPrivacyHasBeenRead, "true"), UriKind.Relative));
            }
        }

        /// <summary>
        /// If press button "Cancel"
        /// </summary>
        private void ButtonCancelTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            Application.Current.Terminate();
        }
    }
}
