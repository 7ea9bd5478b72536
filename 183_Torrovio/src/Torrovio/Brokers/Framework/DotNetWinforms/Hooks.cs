    /*
     * Static entry points that each fetch the WinForms broker from WinformsBrokerMain.GetBroker()
     * and pass the receiving object and arguments to the matching notification method. The methods
     * keep no state, so each call looks up the broker again. Form load/close, control-collection
     * add/remove, layout calls and property sets each have their own entry point.
     */
    namespace Torrovio.Brokers.Framework.DotNetWinforms
    {
        /// <summary>
        /// Actual hook implementation for Winforms
        /// </summary>
        public class Hooks
        {

            /// <summary>
            /// The as-cast gives null if GetBroker returns anything other than a
            /// WinformsBrokerMain, and the following call then throws NullReferenceException.
            /// </summary>
            public static void OnLoadHook(object ThisObject, object childObject)
            {
                WinformsBrokerMain winformBroker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;

                winformBroker.FormOnLoadNotification(ThisObject, childObject);
            }

            public static void OnClosedHook(object ThisObject, object childObject)
            {
                WinformsBrokerMain winformBroker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;

                winformBroker.OnFormClosedNotification(ThisObject, childObject);
            }

            public static void ControlCollectionAddHook(object ThisObject, object control)
            {
                WinformsBrokerMain winformBroker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;

                winformBroker.ControlAddedNotification(ThisObject, control);
            }

            public static void ControlCollectionRemoveHook(object ThisObject, object control)
            {
                WinformsBrokerMain winformBroker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;

                winformBroker.ControlRemovedNotification(ThisObject, control);
            }

            /// <summary>
            /// SuspendLayout and PerformLayout share LayoutNotification and are told apart only by
            /// the DotNetMethod value passed. ResumeLayout uses its own notification because it
            /// also carries a flag.
            /// </summary>
            public static void FormsControlSuspendLayoutHook(object ThisObject)
            {
                WinformsBrokerMain winformBroker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;

                winformBroker.LayoutNotification(ThisObject, RaltaRix.Translators.DotNetMethod.SuspendLayout);
            }

            public static void FormsControlResumeLayoutHook(object ThisObject, object performLayoutObject)
            {
                WinformsBrokerMain winformBroker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;

                // The argument arrives boxed as an object. Unboxing to bool throws
                // InvalidCastException if it holds anything else, including null.
                bool performLayout = (bool)performLayoutObject;

                winformBroker.ResumeLayoutNotification(ThisObject, performLayout);
            }

            public static void FormsControlPerformLayoutHook(object ThisObject)
            {
                WinformsBrokerMain winformBroker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;

                winformBroker.LayoutNotification(ThisObject, RaltaRix.Translators.DotNetMethod.PerformLayout);
            }

            /// <summary>
            /// Common setter hook for:
            ///    Control.Size
            /// </summary>
            /// <param name="ThisObject">The control</param>
            /// <param name="newValue">The new value</param>
            /// <param name="ptrToPropertyName">Pointer to property name that is being set</param>
            public static void GenericPropertySetHook(object ThisObject, object newValue, long ptrToPropertyName)
            {
                // The property name arrives as a raw pointer held in a long, and it is passed on
                // unchanged for the broker to resolve.
                WinformsBrokerMain winformBroker = WinformsBrokerMain.GetBroker() as WinformsBrokerMain;

                winformBroker.SetPropertyNotification(ThisObject, newValue, ptrToPropertyName);
            }

        }
    }
