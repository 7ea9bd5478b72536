/*
 * Date selection contract: a single selected date, or a range given by start and end DateTime
 * values.
 */
using System;
using System.Runtime.InteropServices;

namespace RaltaRix.Virtual.Interfaces
{
    [ComVisible(true)]
    [Guid("A05291C0-8054-4ED8-9983-424A887AD02D")]
    public interface IVirtualMonthCalendar : IVirtualControl
    {
        bool GetIsMultiSelect(ref ObjectUri o);
        DateTime GetSelectedDate(ref ObjectUri o);
        void SetSelectedDate(ref ObjectUri o, DateTime value);
        DateTime GetSelectionStart(ref ObjectUri o);
        DateTime GetSelectionEnd(ref ObjectUri o);
        /// <summary>
        /// Takes both ends of the range in one call; GetSelectionStart and GetSelectionEnd are the
        /// matching getters.
        /// </summary>
        void SelectDates(ref ObjectUri o, DateTime start, DateTime end);

        [IpcAsync]
        event VirtualMonthCalendarEventDelegate DateChanged;
    }
}
