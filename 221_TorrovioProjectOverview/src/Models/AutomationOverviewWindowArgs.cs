/*
 * Carries the arguments for opening an automation overview window: the automation's identity,
 * checked on construction, and whether the window closes together with the designer.
 */
using RaltaRix.Design;
using System;

namespace Torrovio.ProjectOverview.Models
{
    public class AutomationOverviewWindowArgs
    {
        public AutomationOverviewWindowArgs(
          ComponentIdentity componentIdentity,
          bool closeOnDesignerClosed)
        {
            // Rejects empty identities as well as null ones, both with ArgumentNullException, so
            // every instance holds a usable identity.
            if (ComponentIdentity.IsNullOrEmpty(componentIdentity))
                throw new ArgumentNullException(nameof (componentIdentity));
            this.ComponentIdentity = componentIdentity;
            this.CloseOnDesignerClosed = closeOnDesignerClosed;
        }

        public ComponentIdentity ComponentIdentity { get; }

        public bool CloseOnDesignerClosed { get; }
    }
}
