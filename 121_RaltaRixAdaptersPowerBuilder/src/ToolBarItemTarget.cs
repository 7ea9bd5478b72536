/*
 * A toolbar button target whose group id, menu id and text all come from its virtual control. The
 * TargetDescription attributes list these three as its descriptive properties.
 */
using System;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Diagnostics;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using System.ComponentModel;

namespace RaltaRix.Adapters.PowerBuilder
{
    [TargetDescription(0, "Group Id", "GroupId")]
    [TargetDescription(1, "Menu Id", "MenuId")]
    [TargetDescription(2, "Text")]
    [Designer("RaltaRix.Adapters.PowerBuilder.Design.ToolBarItemTargetDesigner, RaltaRix.Adapters.PowerBuilder.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    public class ToolBarItemTarget : VirtualButton, IToolBarItemTarget
    {
        public int MenuId
        {
            get
            {
                string id = mVirtualControl.GetId(ref mObjectId);
                int convertedId = 0;
                // TryParse sets the result to 0 on failure, so an id of "abc" or null yields 0.
                int.TryParse(id, out convertedId);

                return convertedId;
            }
        }

        /// <summary>
        /// Convert.ToInt32 returns 0 for null but throws FormatException for non-numeric text such
        /// as "abc".
        /// </summary>
        public int GroupId => Convert.ToInt32(mVirtualControl.GetId(ref mObjectId));

        public override string Text => mVirtualControl.GetText(ref mObjectId);
    }
}
