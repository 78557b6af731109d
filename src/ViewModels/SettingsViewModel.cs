using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;

namespace Nokia.SpamFilter.UI.ViewModels
{
    /// <summary>
    /// This class provides data and operations to the page which contains the data displaying
    /// and manipulation functions.
    /// You can also define Data properties, Data Model properties, and Data Service methods
    /// </summary>
    public class SettingsViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// backend property
        /// </summary>
        private Models.AppSettings _appSettings;

        /// <summary>
        /// backend property
        /// </summary>
        private string _scheduleAbstract;

        /// <summary>
        /// Timer to monitor the expire of schedule
        /// </summary>
        private Timer _timer;

        /// <summary>
        /// Indicate whether the change of schedule is initiated by expire timer
        /// </summary>
        private bool _isChangedByTimer;

        /// <summary>
        /// Constructor of the class.
        /// </summary>
        public SettingsViewModel()
        {
            // Get the app settings from saved state
            AppSettings = Utils.AppSettingsHandler.RestoreAppSettings();

            // Set to true only by ScheduleExpired and cleared by NotifySettingsChanged, so the
            // save that follows an expiry does not send the RPC schedule notification.
            _isChangedByTimer = false;
            
            // create the timer for monitoring schedule expire
            _timer = new Timer(ScheduleExpired, null, Timeout.Infinite, Timeout.Infinite);
            
            // Only an EnableAllowList change is saved and notified at once through this handler.
            // ScheduleExpired relies on it to persist an expiry.
            AppSettings.ScheduleSection.PropertyChanged += SchedulePropertyChanged;
            
            // Update the expire timer and schedule abstruct
            VerifyScheduleStatus();
        }

        // Dispose all the resources in view model
        #region IDisposable Members

        /// <summary>
        /// Flag indicating if view model is already disposed
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Dispose this instance and its local variables.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose this instance and its local variables.
        /// </summary>
        /// <param name="disposing">Indicate whether the resource should be disposed or not</param>
        private void Dispose(bool disposing)
        {
            // The timer is disposed only on an explicit Dispose. The finalizer path leaves it
            // untouched.
            if (!disposed)
            {
                if (disposing)
                {
                    // Call dispose method of dependent instances
                    _timer.Dispose();
                }
            }

            disposed = true;
        }

        /// <summary>
        /// Destructor of the view model
        /// </summary>
        ~SettingsViewModel()
        {
            Dispose(false);
        }

        #endregion

        /// <summary>
        /// Gets or sets the AppSettings property.
        /// </summary>
        /// <returns />
        public Models.AppSettings AppSettings
        {
            get
            {
                return _appSettings;
            }

            set
            {
                // Compares references, so setting the same instance again raises no event.
                if (_appSettings != value)
                {
                    _appSettings = value;
                    NotifyPropertyChanged("AppSettings");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ScheduleAbstract property.
        /// </summary>
        /// <returns />
        public string ScheduleAbstract
        {
            get
            {
                return _scheduleAbstract;
            }

            set
            {
                if (_scheduleAbstract != value)
                {
                    _scheduleAbstract = value;
                    NotifyPropertyChanged("ScheduleAbstract");
                }
            }
        }

        // SchedulePage's pickers over ScheduleSection: mode 0 is on a schedule, 1 always; repeat 0 once, 1 daily.
        public string[] ScheduleModes { get { return new[] { "scheduled", "always" }; } }
        public string[] RecurrenceOptions { get { return new[] { "once", "daily" }; } }
        public int ScheduleMode { get { return AppSettings.ScheduleSection.EnableSchedule ? 0 : 1; } set { AppSettings.ScheduleSection.EnableSchedule = value == 0; } }
        public int ScheduleRecurrence { get { return AppSettings.ScheduleSection.EnableScheduleRecurrence ? 1 : 0; } set { AppSettings.ScheduleSection.EnableScheduleRecurrence = value == 1; } }
        private static readonly Utils.DateTimeOffsetToTimePickerConvert TimeConvert = new Utils.DateTimeOffsetToTimePickerConvert();
        public DateTime? ScheduleFrom { get { return (DateTime)TimeConvert.Convert(AppSettings.ScheduleSection.ScheduleStartTime, null, null, null); } set { AppSettings.ScheduleSection.ScheduleStartTime = (DateTimeOffset)TimeConvert.ConvertBack(value, null, null, null); } }
        public DateTime? ScheduleTo { get { return (DateTime)TimeConvert.Convert(AppSettings.ScheduleSection.ScheduleEndTime, null, null, null); } set { AppSettings.ScheduleSection.ScheduleEndTime = (DateTimeOffset)TimeConvert.ConvertBack(value, null, null, null); } }

        /// <summary>
        /// Process the changes of Auto Allow settings.
        /// </summary>
        public void ProcessChanges()
        {
            // Runs before the save and the notifications, so both carry the adjusted times.
            AppSettings.ScheduleSection.AdjustTime();
            
            // Save app setting to file
            Utils.AppSettingsHandler.SaveAppSettings(AppSettings);

            // Runs before VerifyScheduleStatus, which may start an expiry.
            NotifySettingsChanged();

            // Update the expire timer and schedule abstruct
            VerifyScheduleStatus();
        }

        /// <summary>
        /// When Enable field changed, need to refresh memory resource and verify schedule status immediately
        /// </summary>
        /// <param name="sender">the sender object</param>
        /// <param name="e">The event</param>
        public void SchedulePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals("EnableAllowList"))
            {
                ProcessChanges();
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Declaration of event handler
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (sender, e) => {};

        /// <summary>
        /// Notify the view the property been changed
        /// </summary>
        /// <param name="propertyName">The name of the property</param>
        private void NotifyPropertyChanged(String propertyName)
        {
            // Never null, because the event starts with an empty handler.
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Notify other pages the schedule of Allow List is changed
        /// </summary>
        private void NotifySettingsChanged()
        {
            // Save-related settings the storage accessor, for other page to use without read app settings from file again
            string scheduleStartTicksString = AppSettings.ScheduleSection.ScheduleStartTime.Ticks.ToString();
            string scheduleEndTicksString = AppSettings.ScheduleSection.ScheduleEndTime.Ticks.ToString();
            List<DataAccess.Setting.SettingItem> settingItems = new List<DataAccess.Setting.SettingItem>();
            List<object> settings = new List<object>();
            settingItems.Add(DataAccess.Setting.SettingItem.EnableAutoAllow);
            settings.Add(AppSettings.ScheduleSection.EnableAllowList);
            settingItems.Add(DataAccess.Setting.SettingItem.EnableSchedule);
            settings.Add(AppSettings.ScheduleSection.EnableSchedule);
            settingItems.Add(DataAccess.Setting.SettingItem.EnableScheduleRecurrence);
            settings.Add(AppSettings.ScheduleSection.EnableScheduleRecurrence);
            settingItems.Add(DataAccess.Setting.SettingItem.ScheduleStartTime);
            settings.Add(scheduleStartTicksString);
            settingItems.Add(DataAccess.Setting.SettingItem.ScheduleEndTime);
            settings.Add(scheduleEndTicksString);
            // The two lists are parallel. settingItems[i] is stored with settings[i], so additions
            // must stay paired and in the same order.
            AppData.StorageAccessor.SetAllSettings(settingItems, settings);
            
            // The flag applies to one notification only. Clearing it lets the next user change
            // reach the background service.
            if (_isChangedByTimer)
            {
                // The change is initiated by expire timer
                _isChangedByTimer = false;
            }
            else
            {
                // The last argument packs both times as "startTicks;endTicks".
                AppData.RpcClient.NotifyScheduleChanged(
                    AppSettings.ScheduleSection.EnableAllowList,
                    AppSettings.ScheduleSection.EnableSchedule,
                    AppSettings.ScheduleSection.EnableScheduleRecurrence,
                    scheduleStartTicksString + ";" + scheduleEndTicksString);
            }
        }

        /// <summary>
        /// Update the expire timer and schedule abstruct
        /// </summary>
        private void VerifyScheduleStatus()
        {
            // Only an enabled, non-recurring schedule is given an expiry timer. A recurring
            // schedule never expires here.
            if (AppSettings.ScheduleSection.EnableAllowList
                && AppSettings.ScheduleSection.EnableSchedule
                && (!AppSettings.ScheduleSection.EnableScheduleRecurrence))
            {
                // update the timer for monitoring schedule expire
                DateTimeOffset curTime = DateTimeOffset.Now;
                // An end time already reached expires the schedule at once, because Timer.Change
                // rejects negative due times other than -1.
                if (curTime >= AppSettings.ScheduleSection.ScheduleEndTime)
                {
                    ScheduleExpired(null);
                }
                else
                {
                    TimeSpan span = AppSettings.ScheduleSection.ScheduleEndTime - curTime;
                    // The timer fires once, because its period is Timeout.Infinite. An end 90
                    // seconds away gives a due time of 90000 ms. Spans beyond Int32.MaxValue ms
                    // (about 24.8 days) make Convert.ToInt32 throw OverflowException.
                    _timer.Change(Convert.ToInt32(span.TotalMilliseconds), Timeout.Infinite);
                }
            }
            else
            {
                // Any other schedule has no expiry: a timer armed for an earlier one is stopped.
                _timer.Change(Timeout.Infinite, Timeout.Infinite);
            }

            // After ScheduleExpired is queued, this still shows the old settings. The summary is
            // refreshed when the queued expiry runs ProcessChanges.
            UpdateScheduleAbstract();
        }

        /// <summary>
        /// Timer expire callback
        /// </summary>
        /// <param name="state">The state object</param>
        private void ScheduleExpired(object state)
        {
            // timer callback is nor UI thread, so use below code to handle
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                // Set on the UI thread before the changes, so the save they trigger skips the RPC
                // notification.
                _isChangedByTimer = true;
                // EnableSchedule is cleared first. If setting EnableAllowList raises the handled
                // change, both values are already false when ProcessChanges saves.
                AppSettings.ScheduleSection.EnableSchedule = false;
                AppSettings.ScheduleSection.EnableAllowList = false;
            });
        }

        /// <summary>
        /// Update the schedule abstruct
        /// </summary>
        private void UpdateScheduleAbstract()
        {
            string abstructString = string.Empty;
            Models.Schedule scheduleSection = AppSettings.ScheduleSection;

            // A disabled schedule shows only the text, with no times.
            if (!scheduleSection.EnableSchedule)
            {
                ScheduleAbstract = "Allowlist_Removed";
                return;
            }
            else if (!scheduleSection.EnableScheduleRecurrence)
            {
                abstructString = "Allowlist_Removed";
            }
            else
            {
                abstructString = "Allowlist_Removed";
            }

            DateTimeOffset startTime = scheduleSection.ScheduleStartTime;
            DateTimeOffset endTime = scheduleSection.ScheduleEndTime;
            // Uses the offset's own clock time, not a local conversion. The result looks like
            // "9:00 AM-5:30 PM, Allowlist_Removed", with the time format set by the current
            // culture.
            ScheduleAbstract = String.Format("{0}-{1}, {2}", startTime.DateTime.ToShortTimeString(), endTime.DateTime.ToShortTimeString(), abstructString);
        }
        #endregion
    }
}
