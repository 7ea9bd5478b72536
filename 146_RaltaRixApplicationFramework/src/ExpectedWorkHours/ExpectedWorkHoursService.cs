using System;
using System.Windows.Forms;
using Torrovio.RaltaRix;

namespace RaltaRix.ApplicationFramework.ExpectedWorkHours
{
    /// <summary>
    /// Keeps the week of expected work hours that the user enters in the dialog, from the day it is shown; the dialog is
    /// to be shown while today has no hours (it starts when it ends).
    /// </summary>
    [Service(typeof(IExpectedWorkHoursService), ServiceType.Singleton, SupportedContainers.Runtime)]
    public class ExpectedWorkHoursService : IExpectedWorkHoursService
    {
        private readonly ExpectedWorkHoursWeek mWeek = new ExpectedWorkHoursWeek();

        public event EventHandler<ExpectedWorkHoursDismissedEventArgs> ExpectedWorkHoursDismissed;

        public void ShowDialog(out bool clickedOK)
        {
            mWeek.UpdateDate();
            clickedOK = ExpectedWorkHoursDialog.Show(mWeek) == DialogResult.OK;
            ExpectedWorkHoursDismissed?.Invoke(this, new ExpectedWorkHoursDismissedEventArgs(clickedOK));
        }

        public bool CanDisplay()
        {
            mWeek.UpdateDate();
            return mWeek.Today.StartTime == mWeek.Today.EndTime;
        }
    }
}
