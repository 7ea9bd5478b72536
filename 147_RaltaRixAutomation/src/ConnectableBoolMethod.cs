/*
 * Runs the wrapped method through ConnectableMethod and then treats its result as a decision,
 * raising SolvedTrue or SolvedFalse with the same execution arguments.
 */
using System.Collections;
using System.Windows.Forms;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using System.ComponentModel.Design;

using RaltaRix.Diagnostics;
using RaltaRix.Design;
using RaltaRix.Utils;

namespace RaltaRix.Automation
{
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.DecisionBlock", "RaltaRix.Automation.Design")]
    public class ConnectableBoolMethod : ConnectableMethod
    {
        #region EVENTS
        /// <summary>
        /// Corresponds to runtime action if condition is true.
        /// </summary>
        public event ExecutionEventHandler SolvedTrue;

        /// <summary>
        /// Corresponds to runtime action if condition is false.
        /// </summary>
        public event ExecutionEventHandler SolvedFalse;
        #endregion

        #region OVERRIDES
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
            // The base call must come first because it fills outputValueHash. The result is then
            // read back under mResultPropInfo.Name, and a null or non-bool result makes the cast
            // throw.
            base.DoCustomWork(instance, inputValueHash, outputValueHash, e);
            bool input = (bool)outputValueHash[mResultPropInfo.Name];
            if (input)
            {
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
        #endregion
    }
}
