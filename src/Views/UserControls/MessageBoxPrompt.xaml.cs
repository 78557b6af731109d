/*
 * Shows a prompt over a page. Most Show overloads fill a new instance and call ShowPrompt, which
 * attaches page and button handlers, fills in the text, picks a themed background, sizes the width
 * to the orientation and then opens a Popup. The two overloads that take a MessageBoxButton use
 * the system MessageBox instead and map its result to the callbacks. While the Popup is open, the
 * page ignores input, its application bar is hidden and its content is dimmed. Tapping OK or
 * Cancel, pressing Back or leaving the page goes through HidePopup, which restores the page,
 * clears the static IsPopup flag and detaches the page handlers.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Microsoft.Phone.Controls;
using System.ComponentModel;
using static Nokia.SpamFilter.DataAccess.Setting;

namespace Nokia.SpamFilter.UI.Views.UserControls
{
    public partial class MessageBoxPrompt : BaseUserControl
    {
        #region Delegates

        /// <summary>
        /// Parameterless callback. It runs after the popup has closed from Cancel, or when the
        /// system MessageBox returns Cancel.
        /// </summary>
        public delegate void ButtonCancelTapDelegate();

        public delegate void ButtonOkTapDelegate();

        #endregion

        #region Static fields

        /// <summary>
        /// Shared by all instances. ShowPopup sets it to true when it opens a popup and HidePopup
        /// sets it back to false, so it tells other code whether some prompt is showing.
        /// </summary>
        public static bool IsPopup
        {
            get;
            set;
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Set by the checkbox Checked and Unchecked handlers. It starts as false, so if the box is
        /// never touched, false is what gets saved.
        /// </summary>
        private bool IsChecked;
        /// <summary>
        /// Set only by the checkbox overload of Show. When it is true, ShowPrompt makes the
        /// checkbox visible and both button handlers save its state.
        /// </summary>
        private bool IsCheckBoxShow;
        /// <summary>
        /// Non-null only between ShowPopup and HidePopup. Both methods test it, so a second show
        /// does nothing and a repeated hide (for example Back and then navigation) is ignored.
        /// </summary>
        private Popup _popup;

        #endregion

        #region Constructor

        public MessageBoxPrompt()
        {
            InitializeComponent();
            Loaded += MessageBoxPromptLoaded;
        }

        #endregion

        #region Show properties

        private string Title { get; set; }

        private string Notes { get; set; }

        private string LinkText { get; set; }

        private string CheckBoxContent { get; set; }

        private string OkButtonText { get; set; }

        private string CancelButtonText { get; set; }

        private MessageBoxPromptButtonType MessageBoxPromptButtonType { get; set; }

        private ButtonOkTapDelegate CurrentButtonOkTap { get; set; }

        private ButtonCancelTapDelegate CurrentButtonCancelTap { get; set; }

        private BasePhoneApplicationPage ParentPage { get; set; }

        #endregion

        #region Static methods

        /// <summary>
        /// Sets only the listed properties. CancelButtonText stays null here, so ShowPrompt keeps
        /// the Cancel button's default content.
        /// </summary>
        public static void Show(BasePhoneApplicationPage page, string title, string notes, string linkText, string okButtonContent, MessageBoxPromptButtonType messageBoxPromptButtonType, ButtonOkTapDelegate buttonOkTap, ButtonCancelTapDelegate buttonCancelTap)
        {
            var messageBoxPrompt = new MessageBoxPrompt
                                       {
                                           ParentPage = page,
                                           Title = title,
                                           Notes = notes,
                                           LinkText = linkText,
                                           OkButtonText = okButtonContent,
                                           CurrentButtonOkTap = buttonOkTap,
                                           CurrentButtonCancelTap = buttonCancelTap,
                                           MessageBoxPromptButtonType = messageBoxPromptButtonType
                                       };
            messageBoxPrompt.ShowPrompt();
        }

        public static void Show(BasePhoneApplicationPage page, string title, string notes, string linkText, string okButtonContent, string cancelButtonContent, MessageBoxPromptButtonType messageBoxPromptButtonType, ButtonOkTapDelegate buttonOkTap, ButtonCancelTapDelegate buttonCancelTap)
        {
            var messageBoxPrompt = new MessageBoxPrompt
                                       {
                                           ParentPage = page,
                                           Title = title,
                                           Notes = notes,
                                           LinkText = linkText,
                                           OkButtonText = okButtonContent,
                                           CancelButtonText = cancelButtonContent,
                                           CurrentButtonOkTap = buttonOkTap,
                                           CurrentButtonCancelTap = buttonCancelTap,
                                           MessageBoxPromptButtonType = messageBoxPromptButtonType
                                       };
            messageBoxPrompt.ShowPrompt();
        }

        public static void Show(BasePhoneApplicationPage page, string title, string notes, MessageBoxPromptButtonType messageBoxPromptButtonType, ButtonOkTapDelegate buttonOkTap, ButtonCancelTapDelegate buttonCancelTap)
        {
            var messageBoxPrompt = new MessageBoxPrompt
                                       {
                                           ParentPage = page,
                                           Title = title,
                                           Notes = notes,
                                           CurrentButtonOkTap = buttonOkTap,
                                           CurrentButtonCancelTap = buttonCancelTap,
                                           MessageBoxPromptButtonType = messageBoxPromptButtonType
                                       };
            messageBoxPrompt.ShowPrompt();
        }

        /// <summary>
        /// MessageBox.Show waits for the user's choice. Only OK and Cancel results reach a
        /// callback, and a null callback is skipped, so any other result triggers nothing.
        /// </summary>
        public static void Show(BasePhoneApplicationPage page, string title, string notes, System.Windows.MessageBoxButton messageBoxButton, ButtonOkTapDelegate buttonOkTap, ButtonCancelTapDelegate buttonCancelTap)
        {
            var result = System.Windows.MessageBox.Show(notes, title, messageBoxButton);
            if (result == System.Windows.MessageBoxResult.OK && buttonOkTap != null)
            {
                buttonOkTap();
            }
            if (result == System.Windows.MessageBoxResult.Cancel && buttonCancelTap != null)
            {
                buttonCancelTap();
            }
        }

        /// <summary>
        /// Maps results the same way as the overload above: OK runs buttonOkTap and Cancel runs
        /// buttonCancelTap, when they are not null.
        /// </summary>
        public static void Show(BasePhoneApplicationPage page, string title, string notes, string okButtonContent, string cancelButtonContent, System.Windows.MessageBoxButton messageBoxButton, ButtonOkTapDelegate buttonOkTap, ButtonCancelTapDelegate buttonCancelTap)
        {
            var result = System.Windows.MessageBox.Show(notes, title, messageBoxButton);
            if (result == System.Windows.MessageBoxResult.OK && buttonOkTap != null)
            {
                buttonOkTap();
            }
            if (result == System.Windows.MessageBoxResult.Cancel && buttonCancelTap != null)
            {
                buttonCancelTap();
            }
        }

        /// <summary>
        /// The only overload that turns on the checkbox. The saved state is written after either
        /// button is tapped.
        /// </summary>
        public static void Show(BasePhoneApplicationPage page, string title, string notes, bool checkbox, string checkboxcontent, MessageBoxPromptButtonType messageBoxPromptButtonType, ButtonOkTapDelegate buttonOkTap, ButtonCancelTapDelegate buttonCancelTap)
        {
            var messageBoxPrompt = new MessageBoxPrompt
                                   {
                                       ParentPage = page,
                                       Title = title,
                                       Notes = notes,
                                       IsCheckBoxShow = checkbox,
                                       CheckBoxContent = checkboxcontent,
                                       CurrentButtonOkTap = buttonOkTap,
                                       CurrentButtonCancelTap = buttonCancelTap,
                                       MessageBoxPromptButtonType = messageBoxPromptButtonType
                                   };
            messageBoxPrompt.ShowPrompt();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Must run on a freshly built instance whose properties were set by a Show overload,
        /// because it reads them to fill the controls before it opens the popup.
        /// </summary>
        private void ShowPrompt()
        {
            ParentPage.BackKeyPress += RootPageBackKeyPress;
            ParentPage.OrientationChanged += RootPageOrientationChanged;
            // This is an assignment, not a subscription, so it replaces whatever handler the page
            // held. Leaving the page then closes the most recent prompt.
            ParentPage.NavigatedFrom = HidePopup;
            ButtonOk.Tap += ButtonOkTap;
            ButtonCancel.Tap += ButtonCancelTap;
            TextBlockTitle.Text = Title;
            TextBlockNotes.Text = Notes;
            if (IsCheckBoxShow)
            {
                DontShowAgainCheckBox.Content = CheckBoxContent;
                DontShowAgainCheckBox.Visibility = Visibility.Visible;
            }

            // Adds 20 pixels below the link only when there is link text, so an empty link takes
            // no vertical space.
            if (string.IsNullOrEmpty(LinkText))
            {
                LinkPrivacy.Margin = new Thickness(0, 0, 0, 0);
            }
            else
            {
                LinkPrivacy.Margin = new Thickness(0, 0, 0, 20); 
            }
            // Runs whether or not the checkbox is shown, so the content is always the given
            // CheckBoxContent, which may be null.
            DontShowAgainCheckBox.Content = CheckBoxContent;
            LinkPrivacy.Content = LinkText;
            // A null or empty text leaves the button's existing content in place.
            if (!string.IsNullOrEmpty(OkButtonText))
            {
                ButtonOk.Content = OkButtonText;
            }
            if (!string.IsNullOrEmpty(CancelButtonText))
            {
                ButtonCancel.Content = CancelButtonText;
            }

            if(IsLightTheme)
            {
                LayoutRoot.Background = new SolidColorBrush(AppData.LightPopupBackground);
            }
            else
            {
                LayoutRoot.Background = new SolidColorBrush(AppData.DarkPopupBackground);
            }

            // In any landscape orientation the root visual's height is used as the width, and
            // otherwise its width. RootPageOrientationChanged applies the same rule later.
            if (ParentPage.Orientation == PageOrientation.Landscape || ParentPage.Orientation == PageOrientation.LandscapeLeft || ParentPage.Orientation == PageOrientation.LandscapeRight)
            {
                LayoutRoot.Width = Application.Current.RootVisual.RenderSize.Height;
            }
            else
            {
                LayoutRoot.Width = Application.Current.RootVisual.RenderSize.Width;
            }
            
            // Any value other than OkCancel, such as Ok, shows the OK button alone.
            if (MessageBoxPromptButtonType == MessageBoxPromptButtonType.OkCancel)
            {
                ButtonOk.Visibility = Visibility.Visible;
                ButtonCancel.Visibility = Visibility.Visible;
            }
            else
            {
                ButtonOk.Visibility = Visibility.Visible;
                ButtonCancel.Visibility = Visibility.Collapsed;
            }
            
            ShowPopup();
        }

        #endregion

        #region Events

        /// <summary>
        /// Closes the popup first, so the callback sees IsPopup as false and an interactive page.
        /// The checkbox state is saved after the callback.
        /// </summary>
        private void ButtonCancelTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            HidePopup();
            if (CurrentButtonCancelTap != null)
            {
                CurrentButtonCancelTap();
            }
            if (IsCheckBoxShow)
            {
                CheckBoxStatusSave();
            }
        }

        /// <summary>
        /// Same order as Cancel: hide the popup, run the callback if one is set, then save the
        /// checkbox state if the box is shown.
        /// </summary>
        private void ButtonOkTap(object sender, System.Windows.Input.GestureEventArgs e)
        {
            HidePopup();
            if (CurrentButtonOkTap != null)
            {
                CurrentButtonOkTap();
            }
            if (IsCheckBoxShow)
            {
                CheckBoxStatusSave();
            }
        }

        /// <summary>
        /// If the popup is open, Back closes it, and setting e.Cancel stops the default back
        /// navigation. ParentPage.OnBackKeyPress is still called each time this handler runs.
        /// </summary>
        private void RootPageBackKeyPress(object sender, CancelEventArgs e)
        {
            if (_popup != null && _popup.IsOpen)
            {
                HidePopup();
                e.Cancel = true;
            }
            ParentPage.OnBackKeyPress();
        }

        /// <summary>
        /// Keeps the popup as wide as the screen when the device rotates. For example, turning to
        /// LandscapeLeft sets the width to the root visual's render height.
        /// </summary>
        private void RootPageOrientationChanged(object sender, OrientationChangedEventArgs e)
        {
            if (e.Orientation == PageOrientation.Landscape || e.Orientation == PageOrientation.LandscapeLeft || e.Orientation == PageOrientation.LandscapeRight)
            {
                ChangeWidth(Application.Current.RootVisual.RenderSize.Height);
            }
            else
            {
                ChangeWidth(Application.Current.RootVisual.RenderSize.Width);
            }
        }

        #endregion

        #region Hepler methods

        /// <summary>
        /// Opens the popup 15 pixels from the top with this control as its child. It makes the page
        /// ignore input, hides the application bar, changes the system tray background and fades
        /// the content panel to 30% opacity.
        /// </summary>
        private void ShowPopup()
        {
            if (_popup == null)
            {
                _popup = new Popup {Child = this, VerticalOffset = 15};
                ParentPage.IsHitTestVisible = false;
                _popup.IsOpen = true;
                
                if(ParentPage.ApplicationBar != null)
                {
                    ParentPage.ApplicationBar.IsVisible = false;
                }
                ParentPage.ChangeSystemTrayBackground(true);
                if (ParentPage.ContentPanel != null)
                {
                    ParentPage.ContentPanel.Opacity = 0.3;
                }

                IsPopup = true;
            }
        }

        /// <summary>
        /// Reverses every change made by ShowPopup and resets _popup and IsPopup, so a later
        /// ShowPopup on this instance would build a new Popup.
        /// </summary>
        private void HidePopup()
        {
            if (_popup != null)
            {
                ParentPage.IsHitTestVisible = true;
                _popup.IsOpen = false;
                
                if (ParentPage.ApplicationBar != null)
                {
                    ParentPage.ApplicationBar.IsVisible = true;
                }
                ParentPage.ChangeSystemTrayBackground(false);
                if (ParentPage.ContentPanel != null)
                {
                    ParentPage.ContentPanel.Opacity = 1;
                }
                // Removes the popup from the page's layout root only if it was added there.
                if (ParentPage.LayoutRoot.Children.Contains(_popup))
                {
                    ParentPage.LayoutRoot.Children.Remove(_popup);
                }
                _popup = null;
                IsPopup = false;
                // Detaching here stops the Back and orientation handlers from acting on a prompt
                // that is already closed.
                ParentPage.BackKeyPress -= RootPageBackKeyPress;
                ParentPage.OrientationChanged -= RootPageOrientationChanged;
            }
        }

        private void ChangeWidth(double width)
        {
            LayoutRoot.Width = width;
        }

        #endregion

        #region Message box prompt load

        private void MessageBoxPromptLoaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion

        /// <summary>
        /// Wired to the checkbox, these two handlers keep IsChecked in step with what the user last
        /// chose.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            IsChecked = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            IsChecked = false;
        }

        /// <summary>
        /// Writes a single setting, PopDialogCheckBoxStatus, as a one-item key list paired with a
        /// one-item value list holding the boxed IsChecked.
        /// </summary>
        private void CheckBoxStatusSave()
        {
            var keys = new List<SettingItem> { SettingItem.PopDialogCheckBoxStatus };
            var values = new List<object> { IsChecked };
            AppData.StorageAccessor.SetAllSettings(keys, values);

        }
    }
}
