/*
 * Designs virtual browser targets. On initialization it adds the "Select Element" and "Extract
 * Table Data" interrogation modes and sets whether global web pages are optional, and when tab
 * pages are added it publishes itself as the dynamic-tab adapter designer and requests the
 * WebControls tab. A per-instance map links each designer tab type to the tab class that
 * implements it.
 */
using System;
using System.ComponentModel.Design;
using Torrovio.Exceptions;
using RaltaRix.Adapters.Virtual.Design;
using RaltaRix.Adapters.Design;
using RaltaRix.Automation.Actions;
using System.Collections.Generic;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Diagnostics;
using RaltaRix.Automation.Processes;
using RaltaRix.Automation.Attributes;
using System.ComponentModel.Design.Serialization;
using RaltaRix.Utils.Extensions;
using System.Linq;

namespace RaltaRix.Adapters.Web.WebBase.Design {
  public class VirtualBrowserDesigner : VirtualControlContainerWindowDesigner, IDynamicTabAdapterDesigner {


    /// <summary>
    /// Starts with WebControls mapped to WebControlsTab; SetTabType only adds missing keys, so an
    /// existing entry is never replaced.
    /// </summary>
    private readonly Dictionary<DynamicDesignerTabType, Type> mTabTypes = new Dictionary<DynamicDesignerTabType, Type>() {
          {DynamicDesignerTabType.WebControls, typeof(WebControlsTab)}
        };

    /// <summary>
    /// Returns null for a tab type that is not in the map.
    /// </summary>
    public Type GetTabType(DynamicDesignerTabType tabType) {
      return mTabTypes.ContainsKey(tabType) ? mTabTypes[tabType] : null;
    }

    public void SetTabType(DynamicDesignerTabType tabType, Type type) {
      if (!mTabTypes.ContainsKey(tabType))
        mTabTypes[tabType] = type;
    }

    /// <summary>
    /// Modes are added only when absent, so initializing more than once does not duplicate them;
    /// subclasses change the global page option through SupportsNonGlobalWebPages.
    /// </summary>
    public override void Initialize(System.ComponentModel.IComponent component) {
      base.Initialize(component);
      InterrogationService.ShowCreateGlobalWebPageOption = SupportsNonGlobalWebPages;

      if (!InterrogationService.Modes.Contains("Select Element")) {
        InterrogationService.AddMode("Select Element");
      }
      if (!InterrogationService.Modes.Contains("Extract Table Data")) {
        InterrogationService.AddMode("Extract Table Data");
      }
    }

    /// <summary>
    /// Null when the target is not a VirtualBrowserTarget.
    /// </summary>
    protected VirtualBrowserTarget VirtualBrowserTarget {
      get {
        return Target as VirtualBrowserTarget;
      }
    }

    protected virtual bool SupportsNonGlobalWebPages {
      get {
        return true;
      }
    }

    protected override void AddTabPages() {
      IServiceContainer serviceContainer = Adapter.Site.GetService<IServiceContainer>(throwOnError: true);

      // Add an IDynamicTabAdapterDesigner to publish it as a service so TargetDesignerBase can call into it on InvokeCreateControl
      if (serviceContainer.GetService<IDynamicTabAdapterDesigner>(false) == null)
        serviceContainer.AddService<IDynamicTabAdapterDesigner>(this, false);


      IDynamicTabController dynamicTabController = Adapter.Site.GetService<IDynamicTabController>(throwOnError: true);
      dynamicTabController.AddDesignerTab(DynamicDesignerTabType.WebControls);
    }
  }
}
