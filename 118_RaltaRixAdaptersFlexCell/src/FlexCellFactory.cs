/*
 * Claims a window for the FlexCell adapter only when a window target is requested and the window's
 * real class is "UOcxWidget". It then builds a grid target over that window's handle and connects
 * it to the virtual broker. Initialize registers the translator assembly with the adapter, and
 * VirtualTranslatorFilesToInject names the same assembly for injection.
 */
using System;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Virtual;

namespace RaltaRix.Adapters.FlexCell;

[TargetFactory("FlexCell Factory", "uocx.dll", "RaltaRix.Translators.FlexCell.x32.dll")]
public class FlexCellFactory : BaseVirtualTargetFactory
{
  [RaltaRix.TypeManagement.MemberVisibility(RaltaRix.TypeManagement.MemberVisibilityLevel.Internal)]
  public override ITarget CreateTarget (Type targetType, ITarget defaultTarget)
  {
    Diagnostic.TraceVerbose (TraceCategory.ADAPTERS, GetType().Name + ".CreateTarget()");

    // Returning null declines the request, so the default target is kept for anything that is not
    // an IWindow request.
    if ( targetType != typeof (IWindow) )
      return null;

    if ( defaultTarget is not IWindow)
      return null;

    IWindow win = (IWindow) defaultTarget;

    if ( !win.RealWindowClassName.Equals ("UOcxWidget", StringComparison.InvariantCultureIgnoreCase) )
      return null;

    Diagnostic.TraceInfo (TraceCategory.ADAPTERS, $"{GetType().Name}.CreateTarget(), Creating FlexCellTarget for {win.Handle:X8}, [{win.RealWindowClassName}]");

    FlexCellGridTarget fcGrid = (FlexCellGridTarget) TargetContainer.CreateTarget (typeof (FlexCellGridTarget));
    // InitializeVirtual comes after Initialize and builds the grid proxy; it throws if the broker
    // does not provide IVirtualGrid.
    fcGrid.Initialize (win.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.Standard);
    fcGrid.InitializeVirtual();

    return fcGrid;
  }

  public override void Initialize (ITarget target)
  {
    base.Initialize (target);
    Adapter.AddFileReference (RaltaRix.PathEx.FixAssemblyName (FLEXCELL_TRANSLATOR, false));
 }

  protected override FileToInject[] VirtualTranslatorFilesToInject
  {
    get
    {
      return new FileToInject[1]
      {
        new FileToInject (FLEXCELL_TRANSLATOR, true)
      };
    }
  }

  private const string FLEXCELL_TRANSLATOR = "RaltaRix.Translators.FlexCell.dll";
  private const string FLEXCELL_TRANSLATOR_32 = "RaltaRix.Translators.FlexCell.x32.dll";
}
