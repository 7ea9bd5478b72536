/*
 * Recognises Farpoint Spread 7.0 grid windows and wraps each one in a FarpointSpread70Target.
 * CreateTarget acts only when the requested type is IWindow and the default target is an IWindow
 * whose virtual window type name is "SPR32A70_SpreadSheet". The target container builds the
 * target, which is initialized with the window handle, virtual broker, invoke manager and standard
 * generic events before its grid proxies are created. Initialize registers the translator assembly
 * with the adapter, and VirtualTranslatorFilesToInject names that same assembly.
 */
namespace RaltaRix.Adapters.FarpointOCX
{
	using System;

	using RaltaRix;
	using RaltaRix.Adapters;
	using RaltaRix.Adapters.Windows;  
	using RaltaRix.Diagnostics;
	using RaltaRix.TypeManagement;

	/// <summary>
	/// Summary description for FarpointSpread70Factory.
	/// </summary>
	[TargetFactory("Farpoint 7.0 Spreadsheet Factory", 
		 "fpspr70.ocx", new string[] { "RaltaRix.Translators.Farpoint.Spread70.x32.dll" })]
	public class Farpoint70Factory : RaltaRix.Adapters.Virtual.BaseVirtualTargetFactory
	{
		private const string FARPOINTSPREAD70_TRANSLATOR = "RaltaRix.Translators.Farpoint.Spread70.dll";
		private const string FARPOINTSPREAD70_TRANSLATOR_32 = "RaltaRix.Translators.Farpoint.Spread70.x32.dll";

    [MemberVisibility(MemberVisibilityLevel.Hidden)]
    public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{   
			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, GetType().Name + ".CreateTarget()");
			if (targetType == typeof(IWindow) && defaultTarget is IWindow)
			{
				IWindow win = (IWindow)defaultTarget;
				string vwTypeName = base.GetVirtualWindowTypeName(win);
				// The comparison ignores case under the invariant culture; a window with any other
				// type name gets no target from this factory.
				if (String.Compare(vwTypeName, "SPR32A70_SpreadSheet", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTERS, GetType().Name + ".CreateTarget(), Creating target for {0:X8}, [{1}]", win.Handle.ToInt32(), win.WindowClassName);
					FarpointSpread70Target target = (FarpointSpread70Target)base.TargetContainer.CreateTarget(typeof(FarpointSpread70Target));
					if (target != null)
					{
						target.Initialize(win.Handle, base.VirtualBroker, InvokeManager, GenericEventsSupport.Standard);
						target.InitializeVirtual();
					}
					return target;
				}
			}
			return null;
		}

    public override void Initialize(ITarget target)
    {
      base.Initialize(target);
			this.Adapter.AddFileReference(PathEx.FixAssemblyName(FARPOINTSPREAD70_TRANSLATOR, false));
    }
    protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			get
			{
        // A new one-element array is built on every read, and its flag is always true.
        return new FileToInject[] { new FileToInject(FARPOINTSPREAD70_TRANSLATOR, true) };
			}
		}
  }
}
