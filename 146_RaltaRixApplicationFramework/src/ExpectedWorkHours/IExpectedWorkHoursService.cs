using System;

namespace RaltaRix.ApplicationFramework.ExpectedWorkHours
{
    /// <summary>
    /// Shows the expected work hours dialog and tells when it was dismissed; the ExpectedWorkHours
    /// component forwards to it.
    /// </summary>
    public interface IExpectedWorkHoursService
    {
        event EventHandler<ExpectedWorkHoursDismissedEventArgs> ExpectedWorkHoursDismissed;

        void ShowDialog(out bool clickedOK);

        bool CanDisplay();
    }
}
