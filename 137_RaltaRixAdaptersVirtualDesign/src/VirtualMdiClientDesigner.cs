/*
 * Designs a virtual MDI client and, among the child controls found under a point, picks the
 * designer of the one with the lowest value from WindowHelper.GetZOrder.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Windows;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualMdiClientDesigner : VirtualControlDesigner
    {
        public override Type GetControlType()
        {
            return typeof(MdiClient);
        }

        protected override IInterrogationTargetDesigner GetChildDesignerFromControls(Dictionary<IControlTarget, int> answerControls)
        {
            // iterate over the discovered controls and fine the control who's handle is "highest" in the z-order
            // this indicates that the control it is the this first child and typically the active child window who's
            // content we are interested in builing a match rule on
            int? zOrder = null;
            IControlTarget topMostTarget = null;
            if (answerControls.Count == 0)
                return null;
            // Only the keys are used; the counts are ignored. With z-orders 3, 1, 1 the first
            // target with 1 is kept, because ties and larger values are skipped.
            foreach (IControlTarget target in answerControls.Keys)
            {
                IntPtr handle = target.GetHandle();
                int z = WindowHelper.GetZOrder(handle);
                if (zOrder != null && zOrder <= z)
                    continue;
                topMostTarget = target;
                zOrder = z;
            }

            // Yields null when the chosen target's designer is not an interrogation designer.
            return TargetDesignerContainer.GetDesigner(topMostTarget) as IInterrogationTargetDesigner;
        }
    }
}
