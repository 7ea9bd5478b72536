/*
 * Carries whether a dismissal came from clicking OK, fixed at construction.
 */
using System;
using Newtonsoft.Json;

namespace RaltaRix.ApplicationFramework.ExpectedWorkHours
{
    public class ExpectedWorkHoursDismissedEventArgs : EventArgs
    {
        public bool ClickedOK { get; private set; }

        public ExpectedWorkHoursDismissedEventArgs(bool clickedOK)
        {
            ClickedOK = clickedOK;
        }
    }
}
