/*
 * Extends the Windows autopilot info provider so it can find virtual targets. GetTargetById parses
 * an IPC URI and asks each virtual control container among the adapter's targets to resolve it.
 * ShouldBuildControlModel skips any ordinary window whose handle already belongs to a virtual
 * target, so that window is not modelled twice.
 */
using System;
using System.Linq;

using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Collections;

namespace RaltaRix.Adapters.Virtual
{
    public class VirtualAutopilotInfoProvider : RaltaRix.Adapters.Windows.WindowsAutopilotInfoProvider
    {
        public VirtualAutopilotInfoProvider(Windows.WindowsAdapter windowsAdapter)
            : base(windowsAdapter)
        {
        }

        public override RaltaRix.Adapters.ITargetBase GetTargetById(string uriString)
        {
            Torrovio.Remoting.IpcUri uri;
            // An unparsable string falls straight through to the exception, just like a URI that
            // no container resolves.
            if (Torrovio.Remoting.IpcUri.Parse(uriString, out uri))
            {
                // The first container that resolves the URI wins; the localId output is not used.
                foreach (ITarget target in WindowsAdapter.GetTargets(null))
                {
                    if (target is VirtualControlContainer vContainer)
                    {
                        bool localId;
                        ITarget virtualBaseType = vContainer.GetVirtualTarget(uri, out localId);
                        if (virtualBaseType != null)
                        {
                            return virtualBaseType;
                        }
                    }
                }
            }
            //if we got here then we couldn't find it by URI
            throw new UriMissingException("Failed to get target for URI = " + uriString);
        }

        protected override bool ShouldBuildControlModel(RaltaRix.Adapters.ITarget target, RaltaRix.Adapters.ITargetProvider targetProvider)
        {
            // A null target, or a target the base class rejects, always yields false.
            if (target != null && base.ShouldBuildControlModel(target, targetProvider))
            {
                // If this is a virtual target, then let the build happen.
                if (IsVirtualTarget(target))
                {
                    return true;
                }
                else
                {
                    // Check if the actual window handle is already claimed by the virtual target.
                    nint hwnd = target.GetHandle();

                    // A zero handle or a missing provider falls through to false, so no model is
                    // built.
                    if (hwnd != IntPtr.Zero && targetProvider != null)
                    {
                        var targets = targetProvider.GetTargets(null).Cast<RaltaRix.Adapters.ITarget>();

                        // For example, if the window has handle H and the provider also lists a
                        // VirtualObject with handle H, this is true and the build is refused.
                        bool isVirtualWithHandle = targets.Any(t =>
                                t.GetHandle() == hwnd && IsVirtualTarget(t));

                        return !isVirtualWithHandle;
                    }
                }
            }

            return false;
        }

        private bool IsVirtualTarget(RaltaRix.Adapters.ITarget target)
        {
            return target is VirtualObject || target is VirtualControlContainer;
        }
    }
}
