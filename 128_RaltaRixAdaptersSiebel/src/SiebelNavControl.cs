/*
 * Navbar control whose target must be a Siebel nav element. When the target attaches, each
 * SiebelNavItem child that is not yet created is attached directly to this control's target. Other
 * uncreated children go through the matching service, and only when the target is an
 * ITargetProvider.
 */
using System;
using RaltaRix.Adapters.Web.Controls;
using System.ComponentModel.Design;
using System.ComponentModel;
using RaltaRix.TypeManagement;
using Torrovio.Exceptions;

namespace RaltaRix.Adapters.Siebel
{
    /// <summary>
    /// A Siebel Navbar control that surfaces Siebel Navigate events.  Contains SiebelNavItem elements within.
    /// </summary>
    [Designer("RaltaRix.Adapters.Siebel.Design.SiebelNavControlDesigner,RaltaRix.Adapters.Siebel.Design", typeof(IDesigner))]
    public class SiebelNavControl : WebControl
    {
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public ISiebelNavElement SiebelNavElement
        {
            get { return Element as ISiebelNavElement; }
        }

        /// <summary>
        /// Allows only ISiebelNavElement targets, so the cast in SiebelNavElement yields the
        /// element rather than null once a target is attached.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(ISiebelNavElement);
        }

        protected SiebelNavStyle NavStyle
        {
            get
            {
                // Checks an element is attached first, because the casting getter would return
                // null without one.
                VerifyElement();
                return SiebelNavElement.NavStyle;
            }
        }

        protected override void AttachControls(ITarget target)
        {
            // We should not do a regular match on our children until after we have discovered that they are NOT SiebelNavItem or similar.
            foreach (IControl c in Controls)
            {
                // Children that are already created are skipped, so running the attach again does
                // not attach them twice.
                if (!c.IsCreated)
                {
                    if (c is SiebelNavItem)
                    {
                        // A nav item shares this control's own Target instead of being matched
                        // against the page.
                        c.Attach(Target);
                    }
                    else if (Target is ITargetProvider)
                    {
                        MatchingService.MatchControl(c, (ITargetProvider)Target, false);
                    }
                }
            }
        }
    }
}
