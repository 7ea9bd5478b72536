/*
 * Routes execution down one of two events according to a boolean input. DoCustomWork reads the
 * value stored under the key "Input" and raises SolvedTrue or SolvedFalse, and the block creates
 * no data fittings of its own.
 */
using Microsoft.CSharp.RuntimeBinder;
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Automation
{
    [Serializable]
    [ObjectExplorer(false)]
    [System.Drawing.ToolboxBitmap(typeof(ConnectableBoolDecision), "ConnectableBoolDecision.bmp")]
   [ToolboxItem(true)]
    [ToolboxItemName("Decision")]
    [ConnectionBlock("RaltaRix.Automation.Design.BoolDecisionBlock", "RaltaRix.Automation.Design", "Decision", true)]
    public class ConnectableBoolDecision : ConnectableWorker
    {
        #region PROPERTIES
        public bool Input
        {
            get { return mInput; }
            set { mInput = value; }
        }
        bool mInput;
        #endregion

        #region EVENTS
        public event ExecutionEventHandler SolvedFalse;
        public event ExecutionEventHandler SolvedTrue;
        #endregion

        #region OVERRIDES
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
            // Without an "Input" entry, a warning is traced and neither event fires.
            if (!inputValueHash.ContainsKey("Input"))
            {
                Diagnostic.TraceWarning(TraceCategory.AUTOMATION, Automator, ConnectableHost.GetBaseInstance(this, e), DisplayName + ": DoCustomWork was not passed an input value");
                return;
            }
            // A null or non-bool value under this key makes the cast throw instead of choosing a
            // branch.
            bool input = (bool)inputValueHash["Input"];
            if (input)
            {
                // Each event is raised only when it has a handler; with none attached, the chosen
                // branch simply ends here.
                if (this.SolvedTrue != null)
                {
                    SolvedTrue(this, e);
                }
            }
            else
            {
                if (this.SolvedFalse != null)
                {
                    SolvedFalse(this, e);
                }
            }
        }

        protected override void CreateDataFittings()
        {}
        #endregion
    }
}
