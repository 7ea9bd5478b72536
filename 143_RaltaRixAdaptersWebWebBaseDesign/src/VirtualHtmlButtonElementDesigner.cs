/*
 * Designs button element targets: it rejects other components at initialization and creates
 * BasicButton controls with match rules.
 */
using System;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Design;
using System.ComponentModel.Design;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Automation.Actions;

namespace RaltaRix.Adapters.Web.WebBase.Design {
  public class VirtualHtmlButtonElementDesigner : VirtualHtmlElementDesigner {
    IHtmlButtonElementTarget mButtonElementTarget;

    public override void Initialize(System.ComponentModel.IComponent component) {
      mButtonElementTarget = component as IHtmlButtonElementTarget;
      if (mButtonElementTarget == null)
        throw new BaseApplicationException("Component is not a IHtmlButtonElementTarget.");
      base.Initialize(component);
    }

    public override Type GetControlType() {
      return typeof(BasicButton);
    }

    /// <summary>
    /// Short-circuits at the first builder that returns true, in this order: ID rule, basic element
    /// rules, element name, element type, element index. The index rule runs only when every
    /// earlier rule has returned false.
    /// </summary>
    public override bool CreateControlMatchRules(Adapters.IMatchControl control, Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption) {
      return (TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption) || CreateBasicElementMatchRules(control, provider) || CreateElementNameMatchRule(control, provider) || CreateElementTypeMatchRule(control, provider) || CreateElementIndexMatchRule(control, provider));
    }
  }
}
