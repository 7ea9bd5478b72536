/*
 * Designs a virtual control that hosts a window: on the first hit test after the host has a
 * window, it builds a VirtualControlWindowDesigner with the host as parent target and registers it
 * as the window's substitute designer, then passes every hit test to it. Until then the host
 * designer answers for itself.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Virtual.Design
{
    public class VirtualControlWindowHostDesigner : VirtualControlDesigner
    {
        VirtualControlWindowHost mVirtualControlWindowHost;
        VirtualControlWindowDesigner mDesigner;

        public override Type GetControlType()
        {
            return typeof(Control);
        }

        public override void Initialize(IComponent component)
        {
            // Checked before base initialization so a wrong component fails without initializing
            // the base.
            mVirtualControlWindowHost = component as VirtualControlWindowHost;
            if (mVirtualControlWindowHost == null)
            {
                throw new BaseApplicationException("Component is not a virtual control window host.");
            }

            base.Initialize(component);
        }

        public override IInterrogationTargetDesigner GetDesignerAtPoint(Point point, string mode)
        {
            IInterrogationTargetDesigner result = this;

            // The wrapper is built only once; later calls reuse it even if the host's window
            // changes.
            if (mDesigner == null)
            {
                IWindow parentWindow = mVirtualControlWindowHost.Window;

                if (parentWindow != null)
                {
                    // An earlier substitute is removed and disposed first, so the wrapper's
                    // Initialize looks up the window's designer while no substitute is registered.
                    if (TargetDesignerContainer.IsSubstituted(parentWindow))
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, string.Format("VirtualControlWindowHostDesigner - Replacing substitute designer for window {0}", parentWindow));
                        ITargetDesigner old = TargetDesignerContainer.GetDesigner(parentWindow);
                        TargetDesignerContainer.RemoveDesignerSubstitute(parentWindow);
                        old.Dispose();
                    }

                    mDesigner = new VirtualControlWindowDesigner(mVirtualControlWindowHost);
                    mDesigner.Initialize(parentWindow);
                    TargetDesignerContainer.AddDesignerSubstitute(parentWindow, mDesigner);
                }
            }

            if (mDesigner != null)
            {
                result = mDesigner.GetDesignerAtPoint(point, mode);
            }

            return result;
        }
    }
}
