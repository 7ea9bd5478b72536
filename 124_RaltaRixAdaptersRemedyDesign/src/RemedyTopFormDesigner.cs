/*
 * Narrows the FormDesigner's match rules for top-level forms to a class-name rule.
 */
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Remedy.Controls;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.Remedy.Design
{
    public class RemedyTopFormDesigner : FormDesigner
    {
        /// <summary>
        /// matchRuleOption is ignored; the result is whatever CreateClassNameMatchRule returns for
        /// this control and provider.
        /// </summary>
        public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            return CreateClassNameMatchRule(control, provider);
        }
    }
}
