using System.ComponentModel;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows.Targets;
using System.Drawing.Design;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Windows.MatchRules
{
    /// <summary>
    /// Matches a toolbar button by its button id.
    /// </summary>
    [MatchRuleAttribute(typeof(RaltaRix.Adapters.Windows.Targets.ToolBarButton), MatchRuleAllow.Default, null, true, false)]
    [Description("Tool Bar Button Id Match Rule")]
    [ToolboxItem(false), DesignerCategory("Code")]
    public class ToolBarButtonIdMatchRule : MatchRule
    {
        #region private data
        private int mButtonId = default( int );
        #endregion

        #region RaltaRix.MatchRule overrides 

        /// <summary>
        /// Sets the default values for the match rule.
        /// </summary>
        /// <param name="control">The system matching object.</param>
        /// <param name="target">The target object.</param>
        [Description("Sets the default values for the match rule.")]
        public override void Initialize(IControl control, ITarget target)
        {
            this.Initialize(target);
        }
        #endregion


        /// <summary>
        /// Gets or sets the Button Id for this MatchRule.
        /// </summary>
        [Description("Gets or sets the Button Id for this MatchRule.")]
        public int ButtonId
        {
            get
            {
                return this.mButtonId;
            }
            set
            {
                this.mButtonId = value;
            }
        }

        /// <summary>
        /// Initializes the match rule with the specified target
        /// </summary>
        /// <param name="target">The target</param>
        [Description("Set default values for the match rule.")]
        public void Initialize(ITarget target)
        {
            if (target is IToolBarButtonTarget)
            {
                this.mButtonId = ((IToolBarButtonTarget)target).ButtonId;
            }
        }

        /// <summary>
        /// Returns true if the window matches this match rule.
        /// </summary>
        /// <param name="target"></param>
        /// <returns></returns>
        [Description("Returns true if the window matches this match rule.")]
        public override bool IsMatch(ITarget target)
        {
            bool f_IsMatch = false;
            IToolBarButtonTarget r_ToolbarTarget = target as IToolBarButtonTarget;
            if (r_ToolbarTarget != null)
            {
                f_IsMatch = this.mButtonId == r_ToolbarTarget.ButtonId;
                if (!f_IsMatch)
                    Diagnostic.TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, Control, string.Format("{0} failed for window {1} - ButtonId: {2}, Target ButtonId: {3}", this.GetType().Name, target, this.ButtonId, r_ToolbarTarget.ButtonId));
            }

            // Return whether any match occurred
            return f_IsMatch;
        }
    }
}
