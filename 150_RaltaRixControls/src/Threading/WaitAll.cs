/*
 * Blocks a workflow until all of its WaitHandle inputs are signalled or a timeout elapses, then
 * raises either wait-completed or timed-out. DoCustomWork hands the wait to Execute on a
 * background thread and waits for a private event without blocking the UI; Execute sets that event
 * on every path. The inputs are dynamic WaitHandle properties, each shown as a deletable body
 * fitting, and they are added and removed through AddFitting and RemoveFittings.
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
    /// Summary description for WaitAll.
    /// </summary>
    [ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
    public class WaitAll : BaseWaitControl
    {
        private delegate void WaitExecutionDelegate(Hashtable inputValueHash, ExecutionEventArgs e, EventWaitHandle waitHandle);

        /// <summary>
        /// When overridden, applies custom functionality.
        /// </summary>
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
            // Execute sets this on every path, including when there are no handles and when the
            // wait or a fire call throws.
            AutoResetEvent waitHandle = new AutoResetEvent(false);

            WaitExecutionDelegate wed = new WaitExecutionDelegate(Execute);
            RaltaRix.Utils.AsyncHelper.FireAndForget(wed, new object[] { inputValueHash, e, waitHandle });

            RaltaRix.Utils.ThreadHelper.WaitWithoutUIBlock(waitHandle);
        }

        /// <summary>
        /// Execute.
        /// </summary>
        protected void Execute(Hashtable inputValueHash, ExecutionEventArgs e, EventWaitHandle waitHandle)
        {
            ArrayList arrWaitHandles = new ArrayList();

            // Values that are not WaitHandles are ignored, e.g. a Timeout value or an input
            // holding null.
            foreach (object objWaitHandle in inputValueHash.Values)
            {
                if (objWaitHandle is WaitHandle)
                    arrWaitHandles.Add(objWaitHandle);
            }

            // With no handles, neither wait-completed nor timed-out is raised.
            if (arrWaitHandles.Count == 0)
            {
                waitHandle.Set();
                return;
            }

            int intTimeout;
            // A Timeout input overrides the property, e.g. "250" gives 250 ms; a value that cannot
            // be converted is logged and the property value is used instead.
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

            WaitHandle[] handles = (WaitHandle[])arrWaitHandles.ToArray(typeof(WaitHandle));
            try
            {
                // WaitAll returns false on timeout; a timeout of -1 waits forever, and any other
                // negative value throws.
                if (WaitHandle.WaitAll(handles, intTimeout, true))
                    this.FireWaitCompleted(e);
                else
                    this.FireTimedOut(e);
            }
            finally
            {
                waitHandle.Set();
            }
        }

        /// <summary>
        /// CreateDataFittings.
        /// </summary>
        protected override void CreateDataFittings()
        {
            System.Reflection.PropertyInfo[] properties = this.DynamicMembers.GetProperties();
            // Guarantees at least one input; AddFitting adds its own fitting, and properties is
            // the snapshot taken before it, so that input is not added twice.
            if (properties.Length == 0)
                this.AddFitting();
            foreach (System.Reflection.PropertyInfo property in properties)
            {
                DataFitting fitting = new DataFitting(this.UniqueId, property, Site as IServiceProvider);
                fitting.DisplayName = "";
                fitting.Deletable = true;
                this.BodyFittings.Add(fitting);
            }
        }

        /// <summary>
        /// AddFitting.
        /// </summary>
        public override void AddFitting()
        {
            string uniqueName = this.GetUniquePropertyName();
            // The new dynamic property is typed WaitHandle and uses a name from
            // GetUniquePropertyName.
            System.Reflection.PropertyInfo property = this.DynamicMembers.AddProperty(uniqueName, typeof(WaitHandle), false, true);

            DataFitting fitting = new DataFitting(this.UniqueId, property, Site as IServiceProvider);
            fitting.DisplayName = "";
            fitting.Deletable = true;
            this.BodyFittings.Add(fitting);

            this.FireFittingsChanged();
        }

        /// <summary>
        /// RemoveFitting.
        /// </summary>
        public override void RemoveFittings(RaltaRix.Automation.BaseFitting[] fittings)
        {
            foreach (BaseFitting fitting in fittings)
            {
                // The dynamic property is found through the name of the fitting's input member.
                this.DynamicMembers.RemoveProperty(fitting.InMember.Name);
                this.BodyFittings.Remove(fitting);
            }
            this.FireFittingsChanged();
        }
    }
}
