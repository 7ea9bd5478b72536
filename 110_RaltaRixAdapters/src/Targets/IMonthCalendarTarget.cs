/*
 * Month calendar target with a single SelectedDate and a start-to-end selection range set through
 * SelectDates; DateChanged uses the Windows Forms DateRangeEventHandler.
 */
using System;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Month Calendar")]
    public interface IMonthCalendarTarget : IControlTarget
    {
        bool MultiSelect { get; }
        DateTime SelectedDate { get; set; }
        DateTime SelectionStart { get; }
        DateTime SelectionEnd { get; }

        void SelectDates(DateTime start, DateTime end);

        event DateRangeEventHandler DateChanged;
    }
}
