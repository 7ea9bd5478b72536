using System.ComponentModel;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows.Targets;
using System.Drawing.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a menu item by its menu item id.
    /// </summary>
    [MatchRuleAttribute(typeof(MenuItem), MatchRuleAllow.Default, null, true, false)]
    [Description("Menu Item Id Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    public class MenuItemIdMatchRule : MatchRule
    {
        #region private data
        private int mMenuItemId = default(int);
        #endregion

        #region RaltaRix.MatchRule overrides 

        #region Initialize


        /// <summary>
        /// Initialize the match rule with the target and control
        /// </summary>
        /// <overview>
        /// The <strong>Initialize</strong> method of the MatchRule class allows
        /// the rule to optionally initialize itself based on the target that 
        /// it matches.  Usually, this would make a MatchRule have specific construction requirements
        /// that impact when it is configured for operation.
        /// </overview>
        /// <param name="control">The control</param>
        /// <param name="target">The target</param>
        public override void Initialize(IControl control, ITarget target)
        {
            this.Initialize(target);
        }// public override void Initialize(IControl control, ITarget target)
        #endregion

        #endregion

        /// <summary>
        /// Gets or sets the menu id for this match rule.
        /// </summary>
        /// <value>The menu id.</value>
        public int MenuItemId
        {
            get
            {
                return this.mMenuItemId;
            }
            set
            {
                this.mMenuItemId = value;
            }
        }

        /// <summary>
        /// Initializes the match rule with the specified target
        /// </summary>
        /// <overview>
        /// The <strong>Initialize</strong> method of the MatchRule class allows
        /// the rule to optionally initialize itself based on the target that 
        /// it matches.  Usually, this would make a MatchRule have specific construction requirements
        /// that impact when it is configured for operation.
        /// </overview>
        /// <param name="target">The target</param>
        public void Initialize(ITarget target)
        {
            if (target is MenuItem)
            {
                this.mMenuItemId = ((MenuItem)target).MenuItemId;
            }
        }// public void Initialize(ITarget target)

        /// <summary>
        /// Tests whether the specified target matches the match rule
        /// </summary>
        /// <param name="target">The target</param>
        /// <returns>
        /// A boolean result where true equals a match for the target.
        /// </returns>
        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            MenuItem mi = target as MenuItem;
            if (mi != null)
            {
                isMatch = this.MenuItemId == mi.MenuItemId;
                if (!isMatch)
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, Control, string.Format("{0} failed for window {1} - MenuItemId: {2}, Target MenuItemId: {3}", this.GetType().Name, target, this.MenuItemId, mi.MenuItemId));
            }

            // Return whether any match occurred
            return isMatch;
        }// public override bool IsMatch(ITarget target)
    }
}
