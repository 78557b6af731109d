/*
 * Settings model whose constructor gives each new instance a fresh Schedule, so ScheduleSection
 * starts non-null.
 */
using System.Windows;

namespace Nokia.SpamFilter.UI.Models
{
    public class AppSettings
    {
        public AppSettings()
        {
            ScheduleSection = new Schedule();
        }

        public Schedule ScheduleSection { get; set; }

    }
}
