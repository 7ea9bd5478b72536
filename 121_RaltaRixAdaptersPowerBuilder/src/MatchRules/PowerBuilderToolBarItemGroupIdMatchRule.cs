/*
 * Match rule keyed on a toolbar item's group id: Initialize captures the group id of a reference
 * toolbar item, and IsMatch accepts a candidate whose group id equals it.
 */
using System.ComponentModel;

namespace RaltaRix.Adapters.PowerBuilder.MatchRules
{
    [Description("PowerBuilder ToolBar Item Group ID Match Rule")]
    [MatchRule(typeof(ToolBarItemTarget), otherMatchRuleAllow: MatchRuleAllow.SelfManaged)]
    [DesignerCategory("Code"), ToolboxItem(false)]
    public class PowerBuilderToolBarItemGroupIdMatchRule : MatchRule
    {
        private long mGroupId;

        public override void Initialize(IControl control, ITarget target)
        {
            IToolBarItemTarget toolBarItem = target as IToolBarItemTarget;

            GroupId = toolBarItem.GroupId;
        }

        [Description("The Group Id of the ToolBarItem.")]
        public virtual long GroupId
        {
            get => mGroupId;
            set => mGroupId = value;
        }

        public override bool IsMatch(ITarget target)
        {
            IToolBarItemTarget toolBarItem = target as IToolBarItemTarget;
            // The target's int GroupId widens to long for this comparison, so a target group id of
            // 7 matches a stored 7L.
            return (toolBarItem.GroupId == mGroupId);
        }
    }
}
