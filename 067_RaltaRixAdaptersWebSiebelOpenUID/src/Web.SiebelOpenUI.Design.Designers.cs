/*
 * Design-time designers for the Siebel Open UI navigation control and for the nav, list and view
 * targets. The nav control designer offers an "Add Nav Item" verb, but only when the control has a
 * NavTarget. The verb opens AddNavigationItemsForm. The target designers map each target to its
 * control type and choose the parent target for new controls: unless the adapter's
 * EnableXrayVision defers to the base logic, that is the current view or the document. They also
 * build names and ordered match-rule chains.
 */
namespace RaltaRix.Adapters.Web.SiebelOpenUI.Design;

using Torrovio;
using Torrovio.Exceptions;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.SiebelOpenUI;
using RaltaRix.Virtual.Web.SiebelOpenUI.Interfaces;
using RaltaRix.Adapters.Web.SiebelOpenUI.Targets;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.SiebelOpenUI.Controls;
using RaltaRix.Adapters.Web.WebBase;
using RaltaRix.Adapters.Web.WebBase.Design;
using RaltaRix.Adapters.Web.WebBase.Targets;

using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections.Generic;

public class SiebelOpenUINavControlDesigner : ControlDesigner
{
  #region Initialization

  /// <summary>
  /// Rejects every other component type before base initialization, so mControl is never null
  /// afterward.
  /// </summary>
  public override void Initialize(IComponent component)
  {
    // enforce the component type
    this.mControl = (component as SiebelNavControl);
    if (this.mControl == null) { throw(new BaseApplicationException("Component is not a SiebelNavControl.")); }
    base.Initialize(component);
  }

  #endregion

  #region Overrides

  protected override void AddVerbs(System.Collections.Generic.IList<DesignerVerb> verbs)
  {
    base.AddVerbs(verbs);

    // only show verbs if control is bound
    if (this.mControl.NavTarget != null)
    { 
      verbs.Add(new DesignerVerb("Add Nav Item", new EventHandler(this.OnAddNavItem)));
    }
  }

  #endregion

  #region Accessors

  private void OnAddNavItem(object sender, EventArgs args)
  {
    // Opens the form, or does nothing when one is already open.
    AddNavigationItemsForm.InitializeForm(this.mControl);
  }

  #endregion

  #region Class Instance Members

  private SiebelNavControl mControl;

  #endregion

}
public class SiebelOpenUINavTargetDesigner : VirtualHtmlElementDesigner
{
  #region Initialization

  public override Type GetControlType()
  {
    return typeof(SiebelNavControl);
  }

  /// <summary>
  /// There is no type check here, so mSiebelNavElement can be null, and the members below guard for
  /// that.
  /// </summary>
  public override void Initialize(IComponent component)
  {
    // enforce the component type
    mSiebelNavElement = (component as SiebelOpenUINavTarget);

    base.Initialize(component);
  }



  #endregion

  #region Overrides

  // View-based nav controls must be children of the view they interact with
  protected override ITarget GetParentTarget(IControl control)
  {           
    ITarget target;
    // Without EnableXrayVision, a nav element inside a view is placed under the current view's
    // target; any other element goes under the document.
    if (!control.Adapter.EnableXrayVision)
    {
      if (mSiebelNavElement != null && mSiebelNavElement.IsViewChild)
      {
        target = SiebelOpenUIHelper.GetTargetForCurrentView(mSiebelNavElement.Document);
      }
      else
      {
        target = ElementTarget.Document;
      }
    }
    else
    {
      target = base.GetParentTarget(control);
    }

    return target;
  }

  /// <summary>
  /// Prefix example: a NavControlBar style, or a missing element, gives "navSelect". Any other
  /// style gives "navDetail" for a view child and "navScreen" otherwise.
  /// </summary>
  protected override string CreateUniqueName()
  {
    string prefix = "navSelect";
    if (mSiebelNavElement != null && mSiebelNavElement.NavStyle != SiebelNavStyle.NavControlBar)
    {
      prefix = mSiebelNavElement.IsViewChild ? "navDetail" : "navScreen";
    }
    return base.CreateUniqueName(prefix);
  }

  #endregion

  #region Class Instance Members

  private SiebelOpenUINavTarget mSiebelNavElement;


  #endregion
}
internal class SiebelOpenUIListDesigner : VirtualHtmlElementDesigner
{
  #region Initialization

  public override System.Type GetControlType()
  {
    return typeof(SiebelList);
  }

  /// <summary>
  /// A target of a different type leaves mSiebelListElement null, and GetParentTarget then uses the
  /// document.
  /// </summary>
  public override void Initialize(System.ComponentModel.IComponent component)
  {
    // enforce the component type
    mSiebelListElement = (component as SiebelOpenUIListTarget);

    base.Initialize(component);
  }

  #endregion

  #region Overrides

  // view controls must be children of the view they interact with
  protected override ITarget GetParentTarget(IControl control)
  {
    ITarget target;

    // Lists are placed under the current view's target whenever the element is known.
    if (!control.Adapter.EnableXrayVision)
    {
      if (mSiebelListElement != null)
      {
        target = SiebelOpenUIHelper.GetTargetForCurrentView(mSiebelListElement.Document);
      }
      else
      {
        target = ElementTarget.Document;
      }
    }
    else
    {
      target = base.GetParentTarget(control);
    }

    return target;
  }
  
  public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
  {
    // The || short-circuits, so the first rule that succeeds wins: Torrovio id, then appletName,
    // then the base rules.
    bool useRules = this.TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption) || this.CreateControlAppletNameMatchRule(control, provider) || base.CreateControlMatchRules(control, provider, matchRuleOption);

    return useRules;
  }

  protected virtual bool CreateControlAppletNameMatchRule(IMatchControl control, ITargetProvider provider)
  {
    return this.CreatePropertyMatchRule("appletName", control, provider, false);
  }

  #endregion

  private SiebelOpenUIListTarget mSiebelListElement;
}

internal class SiebelOpenUIViewDesigner : VirtualHtmlElementDesigner
{
  #region Initialization

  public override void Initialize(System.ComponentModel.IComponent component)
  {
    // Throws on any other type, so mView is set whenever CreateUniqueName runs. The view's Siebel
    // name is the naming prefix.
    this.mView = (component as SiebelOpenUIViewTarget);
    if ((mView == null))
    {
      throw new BaseApplicationException("Component is not SiebelOpenUIViewTarget.");
    }

    base.Initialize(component);
  }

  #endregion

  #region Overrides

  public override Type GetControlType()
  {
    return typeof(SiebelOpenUIViewControl);
  }

  protected override ITarget GetParentTarget(IControl control)
  {
    ITarget target;

    // Views are placed directly under the document, not under another view.
    if (!control.Adapter.EnableXrayVision)
    {
      target = this.ElementTarget.Document;
    }
    else
    {
      target = base.GetParentTarget(control);
    }

    return target;
  }

  protected override string CreateUniqueName()
  {
    return base.CreateUniqueName(this.mView.GetSiebelName());
  }

  public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
  {
    // Stays false when the control's target is not a view or its Siebel name is empty. Unlike the
    // list designer, no base rules are tried as a fallback.
    bool useRules = false;

    SiebelOpenUIViewTarget view = (control.Target as SiebelOpenUIViewTarget);
    if ((view != null))  
    {
      string viewName = view.GetSiebelName();
      if(!string.IsNullOrEmpty(viewName))
      {
        // The first rule that succeeds stops the chain: Torrovio id, then viewTitle, then
        // viewName.
        useRules = this.TryCreateTorrovioIdMatchRule(control, provider, matchRuleOption) || this.CreateViewTitleMatchRule(control, provider) || this.CreateViewNameMatchRule(control, provider);
      }
    }

    return useRules;
  }

  protected virtual bool CreateViewTitleMatchRule(IMatchControl control, ITargetProvider provider)
  {
    return this.CreatePropertyMatchRule("viewTitle", control, provider, false);
  }

  protected virtual bool CreateViewNameMatchRule(IMatchControl control, ITargetProvider provider)
  {
    return this.CreatePropertyMatchRule("viewName", control, provider, false);
  }

  #endregion

  private SiebelOpenUIViewTarget mView;
}
