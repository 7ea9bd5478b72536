using System.Collections;
using System.ComponentModel;

using RaltaRix.Design;
using RaltaRix.TypeManagement;

using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
    /// <summary>
    /// The Try of a Try..Catch: execution passes through it, and an exception thrown on the links
    /// that follow it is handed to the <see cref="CatchHost"/> connected to it.
    /// </summary>
    [FixupAttribute(FixupMode.BeforeStart)]
    [ToolboxItem(true)]
    [ToolboxItemName("Try")]
    [ConnectionBlock("RaltaRix.Automation.Design.ConnectionBlocks.TryBlock", "RaltaRix.Automation.Design")]
    [Scope(ConnectableScope.Local, true, false)]
    [DesignerCategory("Code")]
    public class TryHost : ConnectableWorker
    {
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override string DisplayName
        {
            get { return "TRY"; }
        }

        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override string InstanceName
        {
            get { return "Try..Catch"; }
        }

        /// <summary>
        /// Nothing to do: the Try only passes execution on.
        /// </summary>
        protected override void DoCustomWork(object instance, Hashtable inputValueHash, Hashtable outputValueHash, ExecutionEventArgs e)
        {
        }

        /// <summary>
        /// The Try has no data fittings.
        /// </summary>
        protected override void CreateDataFittings()
        {
        }
    }
}
