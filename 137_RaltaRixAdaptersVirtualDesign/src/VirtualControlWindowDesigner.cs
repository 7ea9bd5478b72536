/*
 * Wraps the interrogation designer registered for a window so that a virtual control host is
 * reported as that window's parent target, and adjusts selection and hit testing for the "Debug
 * Matching" and "Replace Control" modes using the control currently picked in
 * MatchRuleDebuggerService. Initialize must run before GetControlType or GetDesignerAtPoint,
 * because both use the wrapped designer it looks up. In other modes hit tests go to the wrapped
 * designer, and its own answer is swapped for this wrapper.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows.Design;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualControlWindowDesigner : WindowDesigner
    {
        /// <summary>
        /// Target given by the creator; returned as the parent of every control and compared with
        /// the selected control's parent in the debug matching checks.
        /// </summary>
        ITarget mParent;
        IInterrogationTargetDesigner mDesigner;

        public VirtualControlWindowDesigner(ITarget parent)
        {
            mParent = parent;
        }

        public override void Initialize(IComponent component)
        {
            base.Initialize(component);

            // Looked up for the window stored by the base initialization; no designer, or one that
            // is not an interrogation designer, aborts initialization with an exception.
            mDesigner = TargetDesignerContainer.GetDesigner(Window) as IInterrogationTargetDesigner;
            if (mDesigner == null)
            {
                throw new BaseApplicationException("Component does not have an associated designer.");
            }
            
        }

        protected override ITarget GetParentTarget(IControl control)
        {
            return mParent;
        }

        public override Type GetControlType()
        {
            return mDesigner.GetControlType();
        }

        protected override bool AllowSelection(string mode)
        {
            bool result = false;

            // A null mode falls to the default branch, like any unlisted mode, and allows
            // selection.
            switch (mode)
            {
                case "Debug Matching":
                    IControl c = MatchRuleDebuggerService.SelectedControl;
                    if ((c == null) || (c.Parent == null) || (mParent != c.Parent.Target))
                    {
                        break;
                    }

                    result = true;
                    break;

                case "Replace Control":
                    c = MatchRuleDebuggerService.SelectedControl;
                    // Passes only when the wrapped control type equals or derives from the
                    // selected control's type.
                    if ((c == null) || (!c.GetType().IsAssignableFrom(GetControlType())))
                    {
                        break;
                    }

                    result = true;
                    break;

                default:
                    result = true;
                    break;
            }

            return result;
        }

        public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, string mode)
        {
            IInterrogationTargetDesigner result = null;

            if (mode == "Debug Matching")
            {
                IControl selectedControl = MatchRuleDebuggerService.SelectedControl;

                if (selectedControl != null)
                {
                    // When the selected control sits directly under the virtual host, this wrapper
                    // answers; otherwise the point is resolved inside the window.
                    if ((selectedControl.Parent != null) && (selectedControl.Parent.Target == mParent))
                    {
                        result = this;
                    }
                    else
                    {
                        result = mDesigner.GetDesignerAtPoint(point, mode);
                    }
                }
            }
            else if (mode == "Replace Control")
            {
                IControl selectedControl = MatchRuleDebuggerService.SelectedControl;

                if (selectedControl != null)
                {
                    result = mDesigner.GetDesignerAtPoint(point, mode);

                    // The wrapped designer's answer wins; this wrapper is only a fallback for a
                    // type-compatible selection.
                    if ((result == null) && (selectedControl.GetType().IsAssignableFrom(GetControlType())))
                    {
                        result = this;
                    }
                }
            }
            else
            {
                result = mDesigner.GetDesignerAtPoint(point, mode);

                if (result == mDesigner)
                {
                    result = this;
                }
            }

            return result;
        }
    }
}
