/*
 * Blocks until any one of its WaitHandle inputs is signalled or the timeout elapses. Each input
 * property named N is paired with a dynamic output event Output_N and an EventTrigger stored under
 * that event name. When handle N wins, its trigger fires before wait-completed is raised;
 * otherwise timed-out is raised. AddFitting, RemoveFittings and GetInitialServicingEvent keep the
 * property, the event and the trigger map in step.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Collections;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Reflection;

namespace RaltaRix.Controls.Threading
{
    /// <summary>
    /// WaitAny.
    /// </summary>
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    public class WaitAny : BaseWaitControl, IDynamicEventHandler
    {
        /// <summary>
        /// Joins an input property name to its output event name, e.g. Handle1 becomes
        /// Output_Handle1.
        /// </summary>
        private const string EVENT_BASE_NAME = "Output_";
        /// <summary>
        /// Keyed by the full event name, i.e. the prefix plus the property name.
        /// </summary>
        private Hashtable mTriggerFromHandleName = new Hashtable();

        /// <summary>
        /// When overridden, applies custom functionality.
        /// </summary>
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
            ArrayList arrWaitHandles = new ArrayList();
            // Kept parallel to arrWaitHandles, so the index WaitAny returns maps back to the
            // input's name.
            ArrayList arrHandleNames = new ArrayList();

            foreach (string strHandleName in inputValueHash.Keys)
            {
                object objWaitHandle = inputValueHash[strHandleName];
                if (objWaitHandle is WaitHandle)
                {
                    arrWaitHandles.Add(objWaitHandle);
                    arrHandleNames.Add(strHandleName);
                }
            }

            int intTimeout;
            if (inputValueHash.ContainsKey("Timeout"))
            {
                try
                {
                    intTimeout = Convert.ToInt32(inputValueHash["Timeout"]);
                }
                catch (Exception ex)
                {
                    Diagnostics.Diagnostic.TraceError("WaitAny - Error converting 'Timeout' input to Int32.");
                    Diagnostics.Diagnostic.PublishException(ex);
                    intTimeout = this.Timeout;
                }
            }
            else
            {
                intTimeout = this.Timeout;
            }

            // With no handle inputs, the method returns without raising wait-completed or
            // timed-out.
            if (arrWaitHandles.Count == 0)
                return;

            // WaitAny returns the index of the signalled handle (the lowest one if several are
            // signalled), or WaitHandle.WaitTimeout when the time runs out.
            int intResult = WaitHandle.WaitAny(
                (WaitHandle[])arrWaitHandles.ToArray(typeof(WaitHandle)), intTimeout, true);

            // WaitTimeout is larger than any valid index, so a timeout falls to the else branch.
            if (intResult >= 0 && intResult <= arrWaitHandles.Count - 1)
            {
                string strHandleName = (string)arrHandleNames[intResult];
                // If no trigger exists for that name, wait-completed is still raised, just without
                // the per-handle event.
                EventTrigger trigger = (EventTrigger)mTriggerFromHandleName[EVENT_BASE_NAME + strHandleName];
                if (trigger != null)
                {
                    AutoResetEvent eventHandle = new AutoResetEvent(false);
                    trigger.Fire(e, eventHandle);

                    // Waits until eventHandle is set before raising wait-completed.
                    eventHandle.WaitOne();
                }
                this.FireWaitCompleted(e);
            }
            else
            {
                this.FireTimedOut(e);
            }
        }

        /// <summary>
        /// CreateDataFittings.
        /// </summary>
        protected override void CreateDataFittings()
        {
            System.Reflection.PropertyInfo[] properties = this.DynamicMembers.GetProperties();
            if (properties.Length == 0)
                this.AddFitting();
            foreach (System.Reflection.PropertyInfo property in properties)
            {
                // Each fitting pairs an input property with the output event found under the
                // prefixed name.
                System.Reflection.EventInfo associateEvent = Reflector.GetDynamicEvent(EVENT_BASE_NAME + property.Name, this);

                CustomFitting fitting = new CustomFitting(string.Empty, this.UniqueId, property, this.UniqueId, associateEvent,
                    Site as IServiceProvider);
                fitting.Deletable = true;
                
                this.BodyFittings.Add(fitting);
            }
        }

        /// <summary>
        /// AddFitting.
        /// </summary>
        public override void AddFitting()
        {
            EventTrigger newTrigger = new EventTrigger(this);
            string uniqueName = this.GetUniquePropertyName();
            // The trigger key, the dynamic event and the property all derive from uniqueName;
            // DoCustomWork and RemoveFittings rely on that link.
            this.mTriggerFromHandleName.Add(EVENT_BASE_NAME + uniqueName, newTrigger);
            System.Reflection.EventInfo associateEvent = this.DynamicMembers.AddEvent(EVENT_BASE_NAME + uniqueName, typeof(RaltaRix.Automation.ExecutionEventHandler));
            System.Reflection.PropertyInfo property = this.DynamicMembers.AddProperty(uniqueName, typeof(WaitHandle), false, true);
  
            CustomFitting fitting = new CustomFitting(string.Empty, this.UniqueId, property, this.UniqueId, associateEvent,
                Site as IServiceProvider);
            fitting.Deletable = true;
            this.BodyFittings.Add(fitting);

            this.FireFittingsChanged();
        }

        /// <summary>
        /// RemoveFittings.
        /// </summary>
        public override void RemoveFittings(RaltaRix.Automation.BaseFitting[] fittings)
        {
            foreach (BaseFitting fitting in fittings)
            {
                // The trigger key comes from the input member's name, while the event is removed
                // by the output member's name.
                this.mTriggerFromHandleName.Remove(EVENT_BASE_NAME + fitting.InMember.Name);
                this.DynamicMembers.RemoveProperty(fitting.InMember.Name);
                this.DynamicMembers.RemoveEvent(fitting.OutMember.Name);
                this.BodyFittings.Remove(fitting);
            }
            this.FireFittingsChanged();
        }

        /// <summary>
        /// IDynamicEventHandler implementation.
        /// </summary>
        public void GetInitialServicingEvent(string name, out object instance, out System.Reflection.EventInfo eventInfo, string source)
        {
            // Creates a trigger on demand for a name not yet in the map; the host then subscribes
            // to its Fired event.
            EventTrigger trigger = mTriggerFromHandleName[name] as EventTrigger;
            if (trigger == null)
            {
                trigger = new EventTrigger(this);
                mTriggerFromHandleName.Add(name, trigger);
            }

            instance = trigger;
            eventInfo = typeof(EventTrigger).GetEvent("Fired");
        }
    }
}
