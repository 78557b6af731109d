/*
 * Turns the blocked call and message totals that AppData holds into the texts the main page binds
 * to. The texts are set only by ReadCountStatus; each setter raises PropertyChanged so bound views
 * update. Until ReadCountStatus first runs, both texts are null.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Nokia.SpamFilter.DataAccess;
using Nokia.SpamFilter.UI.Resources;

namespace Nokia.SpamFilter.UI.ViewModels
{
    /// <summary>
    /// Main page counts: how many blocked calls and messages the store holds, as the texts shown
    /// under their buttons.
    /// </summary>
    public class MainPageViewModel : INotifyPropertyChanged
    {
        private string _blockedCallCountText;
        private string _blockedSmsCountText;

        public event PropertyChangedEventHandler PropertyChanged;

        public string BlockedCallCountText
        {
            get { return _blockedCallCountText; }
            set
            {
                _blockedCallCountText = value;
                // Raised on every set, even when the new text equals the old one.
                NotifyPropertyChanged("BlockedCallCountText");
            }
        }

        public string BlockedSmsCountText
        {
            get { return _blockedSmsCountText; }
            set
            {
                _blockedSmsCountText = value;
                NotifyPropertyChanged("BlockedSmsCountText");
            }
        }

        /// <summary>
        /// Reads both lists through AppData, so the service prepares them first; a missing list
        /// counts as none.
        /// </summary>
        public void ReadCountStatus()
        {
            IList<Call> calls = AppData.RawBlockedCalls;
            IList<Message> messages = AppData.RawBlockedMessages;
            BlockedCallCountText = CountText(calls == null ? 0 : calls.Count,
                Resources.Resources.MainPage_BlockedCallCount_Singular_Text, Resources.Resources.MainPage_BlockedCallCount_Text);
            BlockedSmsCountText = CountText(messages == null ? 0 : messages.Count,
                Resources.Resources.MainPage_BlockedSmsCount_Singular_Text, Resources.Resources.MainPage_BlockedSmsCount_Text);
        }

        private static string CountText(int count, string singular, string plural)
        {
            // Only a count of exactly one takes the singular format; zero and all larger counts
            // take the plural. For example, 3 calls fill the plural call text with 3, and 1 call
            // fills the singular one with 1.
            return string.Format(count == 1 ? singular : plural, count);
        }

        private void NotifyPropertyChanged(String propertyName)
        {
            // With no subscribers, nothing is raised and the set only stores the value.
            if (null != PropertyChanged)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
