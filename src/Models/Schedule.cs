/*
 * Keeps the blocking schedule settings: whether the allow list and the schedule are on, whether
 * the schedule recurs, and a start and end time. Each setter raises PropertyChanged only when the
 * value really changes. AdjustTime moves the stored start and end onto real dates around the
 * current moment, so that the window is either the one in progress or the next to come.
 */
using System;
using System.ComponentModel;

namespace Nokia.SpamFilter.UI.Models
{
    public class Schedule: INotifyPropertyChanged
    {
        private bool _enableAllowList;
        private bool _enableSchedule;
        private bool _enableScheduleRecurrence;
        private DateTimeOffset _scheduleStartTime;
        private DateTimeOffset _scheduleEndTime;

        /// <summary>
        /// The default hour fields are filled by their initializers before this body runs, so a new
        /// schedule spans 22:00 to 07:00 today, with seconds set to zero.
        /// </summary>
        public Schedule()
        {
            EnableAllowList = false;
            EnableSchedule = true;
            EnableScheduleRecurrence = false;
            DateTime now = DateTime.Now;
            ScheduleStartTime = new DateTime(now.Year, now.Month, now.Day, DefaultStartHour, 0, 0);
            ScheduleEndTime = new DateTime(now.Year, now.Month, now.Day, DefaultEndHour, 0, 0);
        }

        /// <summary>
        /// Setting the same value again raises no notification, so bindings are not refreshed
        /// needlessly.
        /// </summary>
        public bool EnableAllowList
        {
            get { return _enableAllowList; }
            set {
                if (value != _enableAllowList)
                {
                    _enableAllowList = value;
                    NotifyPropertyChanged("EnableAllowList");
                }
            }
        }

        public bool EnableSchedule
        {
            get { return _enableSchedule; }
            set {
                if (value != _enableSchedule)
                {
                    _enableSchedule = value;
                    NotifyPropertyChanged("EnableSchedule");
                }
            }
        }

        public bool EnableScheduleRecurrence
        {
            get { return _enableScheduleRecurrence; }
            set {
                if (value != _enableScheduleRecurrence)
                {
                    _enableScheduleRecurrence = value;
                    NotifyPropertyChanged("EnableScheduleRecurrence");
                }
            }
        }

        public DateTimeOffset ScheduleStartTime
        {
            get { return _scheduleStartTime; }
            set { 
                if (value != _scheduleStartTime)
                {
                    _scheduleStartTime = value;
                    NotifyPropertyChanged("ScheduleStartTime");
                }
            }
        }

        public DateTimeOffset ScheduleEndTime
        {
            get { return _scheduleEndTime; }
            set { 
                if (value != _scheduleEndTime)
                {
                    _scheduleEndTime = value;
                    NotifyPropertyChanged("ScheduleEndTime");
                }
            }
        }

        private readonly int DefaultStartHour = 22;
        private readonly int DefaultEndHour = 7;

        /// <summary>
        /// Keeps only the hour and minute of each stored time, puts both on today's date, then
        /// shifts days so that start comes before end. For example, with 22:00 to 07:00 at 03:00,
        /// start becomes yesterday 22:00 and end today 07:00; at 23:00, end becomes tomorrow 07:00.
        /// </summary>
        public void AdjustTime()
        {
            DateTime now = DateTime.Now;
            DateTime startTime = ScheduleStartTime.LocalDateTime;
            DateTime endTime = ScheduleEndTime.LocalDateTime;
            startTime = new DateTime(now.Year, now.Month, now.Day, ScheduleStartTime.Hour, ScheduleStartTime.Minute, 0);
            endTime = new DateTime(now.Year, now.Month, now.Day, ScheduleEndTime.Hour, ScheduleEndTime.Minute, 0);
            // For a same-day window such as 09:00 to 17:00, once the end has passed both move to
            // tomorrow.
            if (startTime < endTime)
            {
                if (now >= endTime)
                {
                    startTime = startTime.AddDays(1);
                    endTime = endTime.AddDays(1);
                }
            }
            else if (startTime == endTime)
            {
                // Equal times are read as a full 24-hour window.
                endTime = endTime.AddDays(1);
            }
            else
            {
                if (now >= endTime)
                {
                    endTime = endTime.AddDays(1);
                }
                else 
                {
                    startTime = startTime.AddDays(-1);
                }
            }
            ScheduleStartTime = new DateTimeOffset(startTime);
            ScheduleEndTime = new DateTimeOffset(endTime);
        }

        /// <summary>
        /// Starting with an empty handler means NotifyPropertyChanged can invoke the event without
        /// a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (param0, param1) => { };

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
