/*
 * Static entry points that forward form load and close, control collection add and remove, layout
 * and property-set events to the WinForms broker. Each method fetches the broker through
 * WinformsBrokerMain.GetBroker and calls the matching notification, passing ThisObject, the
 * instance the event concerns, unchanged. No state is kept here.
 */
using RaltaRix.Translators;

namespace Torrovio.Brokers.Framework.DotNetWinforms
{
    public class Hooks
    {
        static public void OnLoadHook(object ThisObject, object childObject)
        {
            // The broker is looked up on every call, so each hook reaches whichever broker
            // GetBroker returns at that moment.
            var broker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain; 
            broker.FormOnLoadNotification(ThisObject, childObject);
        }

        static public void OnClosedHook(object ThisObject, object childObject)
        {
            var broker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain; 
            broker.OnFormClosedNotification(ThisObject, childObject);
        }

        static public void ControlCollectionAddHook(object ThisObject, object control)
        {
            var broker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;
            broker.ControlAddedNotification(ThisObject, control);
        }

        static public void ControlCollectionRemoveHook(object ThisObject, object control)
        {
            var broker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;
            broker.ControlRemovedNotification(ThisObject, control);
        }

        static public void FormsControlSuspendLayoutHook(object ThisObject)
        {
            var broker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;
            // SuspendLayout and PerformLayout share LayoutNotification and are told apart by the
            // DotNetMethod value. ResumeLayout has its own notification because it carries the
            // performLayout flag.
            broker.LayoutNotification(ThisObject, DotNetMethod.SuspendLayout);
        }

        static public void FormsControlResumeLayoutHook(object ThisObject, object performLayoutObject)
        {
            var broker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;
            // The flag arrives boxed and is unboxed here; anything other than a boxed bool throws
            // InvalidCastException, and null throws NullReferenceException.
            var performLayout = (bool)performLayoutObject;
            broker.ResumeLayoutNotification(ThisObject, performLayout);
        }

        static public void FormsControlPerformLayoutHook(object ThisObject)
        {
            var broker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;
            broker.LayoutNotification(ThisObject, DotNetMethod.PerformLayout);
        }

        static public void GenericPropertySetHook(object ThisObject, object newValue, long ptrToPropertyName)
        {
            var broker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;
            // ptrToPropertyName is passed through as a raw long and is not read here.
            broker.SetPropertyNotification(ThisObject, newValue, ptrToPropertyName);
        }
    }
}
