/*
 * Adds a write-only Input property to BaseSwitch, registers it as a body data fitting before the
 * base fittings, and looks up the event helper for a case value in the base class's case table.
 */
using System;
using RaltaRix.Design;
using System.ComponentModel;
using RaltaRix.Automation;
using System.Drawing.Design;
using System.Reflection;
using Torrovio.RaltaRix;

namespace RaltaRix.Controls
{
    [ToolboxItem(true), ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require), RaltaRix.Automation.ConnectionBlock("RaltaRix.Controls.Design.ConnectionBlocks.SwitchBlock", "RaltaRix.Controls.Design"), RaltaRix.Design.Scope(ConnectableScope.Local | ConnectableScope.Local, true, false)]
    [RaltaRix.Automation.ConnectionBlockColor(ConnectionBlockColor.Green)]
    [MemberRemovedBehaviorAttribute(false)]
    public class Switch : BaseSwitch
    {
        private Object mInput;

        public Object Input
        {
            set { mInput = value; }
        }
        protected override void CreateDataFittings()
        {
            // The property is looked up by name through reflection, so renaming Input would leave
            // inputPi null.
            PropertyInfo inputPi = typeof(Switch).GetProperty("Input");
            BodyFittings.Add(new DataFitting(InstanceUniqueId, inputPi, Site));
            base.CreateDataFittings();
        }
        protected override bool TryGetEventHelper(Object caseValue, out BaseSwitch.EventHelper eventHelper)
        {

            // A case value with no entry returns false and a null helper instead of throwing from
            // the indexer.
            if (!mEventHelperFromCaseValue.ContainsKey(caseValue))
            {
                eventHelper = null;
                return false;
            }

            // The as cast yields null if the stored entry is not an EventHelper, and true is still
            // returned in that case.
            eventHelper = mEventHelperFromCaseValue[caseValue] as BaseSwitch.EventHelper;
            return true;
        }
    }
}
