/*
 * Recognises Farpoint Spread 2.5 grid windows and wraps each one in a FarpointSpread25Target.
 * CreateTarget acts only when the requested type is IWindow and the default target is an IWindow
 * whose virtual window type name is "SS32X25_Spread". The target container builds the target,
 * which is initialized with the window handle, virtual broker, invoke manager and standard generic
 * events before its grid proxies are created. Initialize registers the translator assembly with
 * the adapter, and VirtualTranslatorFilesToInject names that same assembly.
 */
namespace RaltaRix.Adapters.FarpointOCX
{
	using System;
	using RaltaRix;
	using RaltaRix.Adapters;
	using RaltaRix.Adapters.Windows;  
	using RaltaRix.Adapters.Virtual;
	using RaltaRix.Diagnostics;
	using RaltaRix.TypeManagement;

	/// <summary>
	/// Summary description for FarpointSpread25Factory.
	/// </summary>
	[TargetFactory("Farpoint 2.5 Spreadsheet Factory", 
		 "ss32x25.ocx", new string[] { "RaltaRix.Translators.Farpoint.Spread25.x32.dll" })]
	public class Farpoint25Factory : BaseVirtualTargetFactory
	{
		private const string FARPOINTSPREAD25_TRANSLATOR = "RaltaRix.Translators.Farpoint.Spread25.dll";
		private const string FARPOINTSPREAD25_TRANSLATOR_32 = "RaltaRix.Translators.Farpoint.Spread25.x32.dll";
		
		[MemberVisibility(MemberVisibilityLevel.Hidden)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{   
			Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, GetType().Name + ".CreateTarget()");
			if (targetType == typeof(IWindow) && defaultTarget is IWindow)
			{
				IWindow win = (IWindow)defaultTarget;
				string vwTypeName = base.GetVirtualWindowTypeName(win);
				// The match ignores case under the invariant culture, so "ss32x25_spread" also
				// matches; any other name falls through to return null.
				if (String.Compare(vwTypeName, "SS32X25_Spread", StringComparison.InvariantCultureIgnoreCase) == 0)
				{
					Diagnostic.TraceInfo(TraceCategory.ADAPTERS, GetType().Name + ".CreateTarget(), Creating target for {0:X8}, [{1}]", win.Handle.ToInt32(), win.WindowClassName);
					FarpointSpread25Target target = (FarpointSpread25Target)base.TargetContainer.CreateTarget(typeof(FarpointSpread25Target));
					if (target != null)
					{
						// InitializeVirtual runs second and throws if either grid proxy cannot be
						// created.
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
			this.Adapter.AddFileReference(PathEx.FixAssemblyName(FARPOINTSPREAD25_TRANSLATOR, false));
    }
    protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			get
			{
        return new FileToInject[] { new FileToInject(FARPOINTSPREAD25_TRANSLATOR, true) };
			}
		}
	}
}
