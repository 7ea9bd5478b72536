/*
 * Designer for the SAP frontend window that always matches controls by class name, ignoring the
 * requested match-rule option.
 */
namespace RaltaRix.Adapters.SAP.Design
{
    public class SapFrontendDesigner : RaltaRix.Adapters.Windows.Design.FormDesigner
    {
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, RaltaRix.Adapters.Design.MatchRuleOption matchRuleOption) { return this.CreateClassNameMatchRule(control, provider); }
        public SapFrontendDesigner() { }
    }
}
