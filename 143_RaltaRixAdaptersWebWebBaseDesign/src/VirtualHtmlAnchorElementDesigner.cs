/*
 * Designs anchor element targets: it rejects other components at initialization, creates Link
 * controls, and builds match rules from the anchor's attributes. Initialize checks the component
 * type before base initialization, so a wrong component never reaches the base designer.
 */
using System;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Design;
using System.ComponentModel.Design;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;

namespace RaltaRix.Adapters.Web.WebBase.Design {
  public class VirtualHtmlAnchorElementDesigner : VirtualHtmlElementDesigner {
    IHtmlAnchorElementTarget mAnchorElementTarget;

    public override void Initialize(System.ComponentModel.IComponent component) {
      mAnchorElementTarget = component as IHtmlAnchorElementTarget;
      if (mAnchorElementTarget == null)
        throw new BaseApplicationException("Component is not a IHtmlAnchorElementTarget.");
      base.Initialize(component);
    }

    public override Type GetControlType() {
      return typeof(Link);
    }

    /// <summary>
    /// The || chain stops at the first builder that returns true, in this order: ID rule, basic
    /// element rules, inner text, href, element name, target. Later builders run only when every
    /// earlier one has returned false.
    /// </summary>
    public override bool CreateControlMatchRules(Adapters.IMatchControl control, Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption) {
      return (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption) || CreateBasicElementMatchRules(control, provider) || CreateInnerTextMatchRule(control, provider) || CreateAnchorUrlMatchRule(control, provider) || CreateElementNameMatchRule(control, provider) || CreateAnchorTargetMatchRule(control, provider));
    }

    /// <summary>
    /// Matches on the href property, passing false as the final argument.
    /// </summary>
    protected virtual bool CreateAnchorUrlMatchRule(Adapters.IMatchControl control, Adapters.ITargetProvider provider) {
      return CreatePropertyMatchRule("href", control, provider, false);
    }

    /// <summary>
    /// Matches on the anchor's target attribute, the last rule tried.
    /// </summary>
    protected virtual bool CreateAnchorTargetMatchRule(Adapters.IMatchControl control, Adapters.ITargetProvider provider) {
      return CreatePropertyMatchRule("target", control, provider, false);
    }
  }
}
