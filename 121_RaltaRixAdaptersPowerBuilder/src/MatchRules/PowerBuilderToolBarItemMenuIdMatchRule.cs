/*
 * Match rule keyed on a toolbar item's menu id: Initialize captures the menu id of a reference
 * toolbar item, and IsMatch accepts a candidate whose menu id equals the stored one.
 */
using System.ComponentModel;

namespace RaltaRix.Adapters.PowerBuilder.MatchRules
{
    [Description("PowerBuilder ToolBar Item Menu ID Match Rule")]
    [MatchRule(typeof(ToolBarItemTarget), otherMatchRuleAllow: MatchRuleAllow.SelfManaged)]
    [DesignerCategory("Code"), ToolboxItem(false)]
    public class PowerBuilderToolBarItemMenuIdMatchRule : MatchRule
    {
        private long mMenuId;

        public override void Initialize(IControl control, ITarget target)
        {
            IToolBarItemTarget toolBarItem = target as IToolBarItemTarget;

            MenuId = toolBarItem.MenuId;
        }

        [Description("The associated Menu Id of the ToolBarItem.")]
        public virtual long MenuId
        {
            get => mMenuId;
            set => mMenuId = value;
        }

        public override bool IsMatch(ITarget target)
        {
            IToolBarItemTarget toolBarItem = target as IToolBarItemTarget;
            // The target's int MenuId widens to long, so a menu id of 12 matches a stored 12L.
            return (toolBarItem.MenuId == mMenuId);
        }
    }
}
