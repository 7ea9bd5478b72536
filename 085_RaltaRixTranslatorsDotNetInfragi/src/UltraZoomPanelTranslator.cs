/*
 * Decides whether an object is, or derives from, the panel type named by ULTRA_ZOOMPANEL, and for
 * such objects reports the panel interface and target type names as assembly-qualified strings.
 * Both name methods call Supports first and return an empty string for anything else, including
 * null.
 */
using System;

using Torrovio.Interop;
using RaltaRix.Translators.DotNet.Virtual;
using RaltaRix.Translators.DotNet.WindowsForms;
using RaltaRix.Virtual.Interfaces;
using Translators.DotNet.Common;

namespace RaltaRix.Translators.DotNet.Infragistics
{
  using TraceLevel = Torrovio.Interop.TraceLevel;
  /// <summary>
  /// Basic UltraZoomPanelTranslator class.
  /// </summary>  
  public class UltraZoomPanelTranslator: BaseControlTranslator, IVirtualPanel
  {    
    /// <summary>
    /// Compared by full name through Utilities.IsSubclassOf rather than as a Type object.
    /// </summary>
    private const string ULTRA_ZOOMPANEL = "Infragistics.Win.Misc.UltraZoomPanel";

    /// <summary>
    /// .ctor
    /// </summary>
    /// <param name="virtualBroker">Our hosting virtual broker.</param>
    /// <param name="invokeManagementService">Our hosting invocation management service.</param>
    public UltraZoomPanelTranslator(CVirtualBroker virtualBroker, Torrovio.Remoting.IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService) { }
    
    /// <summary>
    /// Supports method to see if UltraZoomPanel is supported.
    /// </summary>
    /// <param name="o">object instance</param>
    /// <returns>bool value</returns>
    public override bool Supports(object o)
    {     
      if (o == null)       
      {
        ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, "UltraZoomPanelTranslator.Supports: o is null");
        return false;
      }
      Type type = o.GetType();      
      
      if (Utilities.IsSubclassOf(o.GetType(), ULTRA_ZOOMPANEL))
      {
        // Only matches are traced, with the type and its module name; a non-matching type returns
        // false without a trace.
        ScoutInterop.Trace(TraceSource.All, TraceLevel.Info, "UltraZoomPanelTranslator.Supports: {0} in {1}",
          type, type.Module.Name);
        return true;
      }
      return false;
    }

    /// <summary>
    /// VirtualInterfaceTypeName - returns the Interfacename based on the type.
    /// </summary>
    /// <param name="o">Control Instance.</param>
    /// <returns>the VirtualInterface type</returns>
    public override string VirtualInterfaceTypeName(object o)
    {
      if (Supports(o))
      {
        // Assembly-qualified name in the "Type,Assembly" form; the empty string below marks an
        // unsupported object.
        return "RaltaRix.Virtual.Interfaces.IVirtualPanel,RaltaRix.Virtual.Interfaces";
      }      
      return string.Empty;
    }

    public override string TargetTypeName(object o)
    {
      if (Supports(o))
      {
        // Same form as the interface name; Supports runs again here, so a supported object is
        // traced once more on each call.
        return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualPanel, RaltaRix.Adapters.Virtual";
      }
      return string.Empty;
    }
  }
}
