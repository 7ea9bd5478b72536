/*
 * Match rule keyed on a toolbar item's text: Initialize stores the reference target's text, and
 * IsMatch tests a candidate's text against it.
 */
using System;
using RaltaRix.Adapters;
using System.ComponentModel;

namespace RaltaRix.Adapters.PowerBuilder.MatchRules
{
    [Description("PowerBuilder ToolBar Item Text Match Rule")]
    [MatchRule(typeof(ToolBarItemTarget), otherMatchRuleAllow: MatchRuleAllow.SelfManaged)]
    [DesignerCategory("Code"), ToolboxItem(false)]
    public class PowerBuilderToolBarItemTextMatchRule : MatchRule
    {
        private string mText;

        public override void Initialize(IControl control, ITarget target)
        {
            Text = target.Text;
        }

        [Description("The text of the ToolBarItem.")]
        public virtual string Text
        {
            get => mText;
            set => mText = value;
        }

        /// <summary>
        /// string.Equals compares ordinally and case-sensitively, so a stored "Save" does not match
        /// "save".
        /// </summary>
        public override bool IsMatch(ITarget target) => (target.Text.Equals(mText));
    }
}
