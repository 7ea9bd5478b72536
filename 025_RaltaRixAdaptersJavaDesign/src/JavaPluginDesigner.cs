/*
 * Designer for the JavaPlugin control that matches the control by class name alone. On request, it
 * asks the designer of its parent InternetExplorerServer window to look up the designer at this
 * window's screen location. Preparation runs at most once per instance. If a precondition fails,
 * the call returns without marking preparation done, so a later call can try again.
 */
using System;

namespace RaltaRix.Adapters.Java.Design
{
    /// <summary>
    /// Represents the designer for the <see cref="RaltaRix.Adapters.Java.Controls.JavaPlugin"/> control.
    /// </summary>
    public class JavaPluginDesigner : Windows.Design.WindowDesigner
    {
        /// <summary>
        /// Becomes true only after the point lookup has been issued; this class never resets it.
        /// </summary>
        private bool mPrepared = false;

        /// <summary>
        /// Gets the type of the control supported by this designer.
        /// </summary>
        public override Type GetControlType()
        {
            return typeof(Controls.JavaPlugin);
        }

        /// <summary>
        /// Creates the control match rules.
        /// </summary>
        /// <remarks>For broad match, just classname.</remarks>
        /// <param name="control">The control.</param>
        /// <param name="provider">The provider.</param>
        /// <param name="matchRuleOption">The match rule option.</param>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption)
        {
            // The match rule option is ignored; the result is whatever the class-name rule
            // creation reports.
            bool retVal = this.CreateClassNameMatchRule(control, provider);
            return retVal;
        }

        /// <summary>
        /// Prepares the web plugin for creation.
        /// Explicitly trigger creation of our client IWebElement by iterating to an underlying element in the tree for this IE application instance.
        /// </summary>
        public void PrepareWebPluginForCreation()
        {
            if (this.mPrepared)
                return;

            // A parent that is missing or of any other type makes the as-cast yield null.
            Web.InternetExplorerServer ie = (base.Window.Parent as Web.InternetExplorerServer);
            if (ie == null)
            {
                return;
            }

            RaltaRix.Adapters.Design.IInterrogationTargetDesigner d = this.TargetDesignerContainer.GetDesigner(ie) as RaltaRix.Adapters.Design.IInterrogationTargetDesigner;
            if (d == null)
            {
                return;
            }

            // iterator to add IWebElement client for this instance
            d.GetDesignerAtPoint(this.Window.ScreenRectangle.Location, "Default");
            // Set only after the lookup at the window's top-left corner has run with "Default";
            // the designer that the lookup returns is not kept.
            this.mPrepared = true;
        }
    }
}
