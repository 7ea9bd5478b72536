/*
 * Recognises Farpoint Spread 3.0 grid windows and wraps each one in a FarpointSpread30Target.
 * CreateTarget acts only when the requested type is IWindow and the default target is an IWindow
 * whose virtual window type name is "SPR32X30_SpreadSheet". The target container builds the
 * target, which is initialized with the window handle, virtual broker, invoke manager and standard
 * generic events before its grid proxies are created. Initialize registers the translator assembly
 * with the adapter, and VirtualTranslatorFilesToInject lists that same assembly.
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
	/// Summary description for FarpointSpread30Factory.
	/// </summary>
	[TargetFactory("Farpoint 3.0 Spreadsheet Factory", 
		 "spr32x30.ocx", new string[] { "RaltaRix.Translators.Farpoint.Spread30.x32.dll" })]
	public class Farpoint30Factory : RaltaRix.Adapters.Virtual.BaseVirtualTargetFactory
	{
		private const string FARPOINTSPREAD30_TRANSLATOR = "RaltaRix.Translators.Farpoint.Spread30.dll";
    private const string FARPOINTSPREAD30_TRANSLATOR_32 = "RaltaRix.Translators.Farpoint.Spread30.x32.dll";
    
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{   
			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, GetType().Name + ".CreateTarget()");
			if (targetType == typeof(IWindow) && defaultTarget is IWindow)
			{
				IWindow win = (IWindow)defaultTarget;
				string vwTypeName = base.GetVirtualWindowTypeName(win);
				// The comparison ignores case under the invariant culture; any other type name
				// skips this block and the method returns null.
				if (String.Compare(vwTypeName, "SPR32X30_SpreadSheet", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTERS, GetType().Name + ".CreateTarget(), Creating target for {0:X8}, [{1}]", win.Handle.ToInt32(), win.WindowClassName);
					FarpointSpread30Target target = (FarpointSpread30Target)base.TargetContainer.CreateTarget(typeof(FarpointSpread30Target));
					// If the container returns null, that null is returned and neither Initialize
					// call runs.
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
			this.Adapter.AddFileReference(PathEx.FixAssemblyName(FARPOINTSPREAD30_TRANSLATOR, false));
    }
    protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			get
			{
              return new FileToInject[] { new FileToInject(FARPOINTSPREAD30_TRANSLATOR, true) };
			}
		}
	}
}
