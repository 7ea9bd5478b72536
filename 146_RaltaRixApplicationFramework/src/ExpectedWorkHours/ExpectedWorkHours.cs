/*
 * Exposes a work-hours dialog service as a globally scoped component. After deserialization in
 * runtime mode, it looks up IExpectedWorkHoursService from its site. ShowDialog and CanDisplay
 * then forward to that service, and the service's dismissed event is raised again with this
 * component as sender. Outside runtime mode no service is looked up, so the forwarding methods
 * need a runtime-mode deserialization to have run first. Dispose removes the handler that
 * deserialization attached.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.ApplicationFramework.ExpectedWorkHours
{
    [Scope(ConnectableScope.Global)]
    [ToolboxBitmap(typeof(ExpectedWorkHours), "ExpectedWorkHours.ico")]
    public class ExpectedWorkHours : Component, IPostDeserialization
    {
        /// <summary>
        /// Stays null until OnDeserializationComplete runs in runtime mode; ShowDialog and
        /// CanDisplay dereference it without a check.
        /// </summary>
        IExpectedWorkHoursService mExpectedWorkHoursService;

        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public event EventHandler<ExpectedWorkHoursDismissedEventArgs> ExpectedWorkHoursDismissed;

        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public void ShowDialog(out bool clickedOK)
        {
            mExpectedWorkHoursService.ShowDialog(out clickedOK);
        }

        [MemberVisibility(MemberVisibilityLevel.Basic)]
        public bool CanDisplay()
        {
            return mExpectedWorkHoursService.CanDisplay();
        }

        void mExpectedWorkHoursService_ExpectedWorkHoursDismissed(object sender, ExpectedWorkHoursDismissedEventArgs e)
        {
            // Passes the service's event args on unchanged and replaces only the sender; nothing
            // is raised when there are no subscribers.
            if (ExpectedWorkHoursDismissed != null)
            {
                ExpectedWorkHoursDismissed(this, e);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (mExpectedWorkHoursService != null)
                {
                    // Removing the handler stops the service's event from keeping a reference to
                    // this disposed component.
                    mExpectedWorkHoursService.ExpectedWorkHoursDismissed -= mExpectedWorkHoursService_ExpectedWorkHoursDismissed;
                }
            }

            base.Dispose(disposing);
        }

        [MemberVisibility(MemberVisibilityLevel.System)]
        public void OnDeserializationComplete(object sender)
        {
            // Outside runtime mode the lookup and its exception are skipped, and the service field
            // stays null.
            if(!ComponentSite.InRuntimeMode(this))
            {
                return;
            }

            mExpectedWorkHoursService =
                Site.GetService(typeof(IExpectedWorkHoursService)) as IExpectedWorkHoursService;

            if (mExpectedWorkHoursService == null)
            {
                throw new ServiceNotAvailableException(typeof(IExpectedWorkHoursService));
            }

            mExpectedWorkHoursService.ExpectedWorkHoursDismissed += mExpectedWorkHoursService_ExpectedWorkHoursDismissed;
        }
    }
}
