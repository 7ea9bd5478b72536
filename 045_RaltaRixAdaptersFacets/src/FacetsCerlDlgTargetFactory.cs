/*
 * Creates a broker-backed list-box target for one kind of child window. The window's real class
 * name must begin with AFXWND, and GetVirtualWindowTypeName must return CER_USERDEF_LISTBOX. That
 * target is initialized with the handle, VirtualBroker and InvokeManager, then with
 * InitializeVirtual. Every other window yields null.
 */
using System;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Facets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Facets
{
	/// <summary>
	/// Unlike the CerlCtl factory, this registration gives a plain name with no match mode,
	/// together with the x32 translator assembly.
	/// </summary>
	[TargetFactory("Facets CerlDlg Factory", "cerldlg0.dll", new string[] { "RaltaRix.Translators.Facets.CerlDlg.x32.dll" })]
	public class FacetsCerlDlgTargetFactory : BaseVirtualTargetFactory
	{
		private const string FACETS_CERLDLG_TRANSLATOR = "RaltaRix.Translators.Facets.CerlDlg.dll"; 
		private const string FACETS_CERLDLG_TRANSLATOR_32 = "RaltaRix.Translators.Facets.CerlDlg.x32.dll"; 
	
		private const string MFC_WINDOW_CLASS = "AFXWND";
		private const string USERDEF_LISTBOX_TYPE = "CER_USERDEF_LISTBOX";
		
		[MemberVisibility(MemberVisibilityLevel.AutomationUtility)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			ITarget VirtualTarget = null;
			
			IWindow window = defaultTarget as IWindow;
			if (window == null)
			{
				return null;
			}
			

			if (window.WindowType == WindowType.Child)
			{
				string realClassName = window.RealWindowClassName;
				string hwnd = window.Handle.ToInt32().ToString("X");
				Diagnostic.TraceInfo("FacetsCerlDlgTargetFactory: HWND:" + hwnd + " realClassName:" + realClassName);
				// Only this comparison is upper-cased; the trace above keeps the class name's
				// original case. A child window without the prefix leaves at once with null.
				if (!realClassName.ToUpper().StartsWith(MFC_WINDOW_CLASS))
				{
					return null;
				}

				string windowType = GetVirtualWindowTypeName(window);
				Diagnostic.TraceInfo("FacetsCerlDlgTargetFactory: HWND:" + hwnd + " typeString:" + windowType);
			
				// An exact, case-sensitive match. Any other type string falls through, and null is
				// returned.
				if (windowType.Equals(USERDEF_LISTBOX_TYPE))
				{
                    VirtualTarget = TargetContainer.CreateTarget(typeof(RaltaRix.Adapters.Facets.Targets.UserdefListboxTarget));
                    RaltaRix.Adapters.Facets.Targets.UserdefListboxTarget CerlCtlListboxTarget = VirtualTarget as RaltaRix.Adapters.Facets.Targets.UserdefListboxTarget;
                    if (CerlCtlListboxTarget != null)
                    {
                        CerlCtlListboxTarget.Initialize(window.Handle, this.VirtualBroker, this.InvokeManager, GenericEventsSupport.Standard);
                        CerlCtlListboxTarget.InitializeVirtual();
                        Diagnostic.TraceInfo("UserdefListboxTarget created for Hwnd " + hwnd);
                    }
                }
			}
			return VirtualTarget;
		}
		
		// Same order as the CerlCtl factory: base initialization first, then the CerlDlg
		// translator as a file reference.
		public override void Initialize(ITarget target)
		{
			base.Initialize(target);
			Adapter.AddFileReference(PathEx.FixAssemblyName(FACETS_CERLDLG_TRANSLATOR, false));
		}
		
		/// <summary>
		/// Gets the broker files that this adapter depends on.
		/// </summary>
		/// <value>An array of files to inject.</value>
		protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			get
			{
				return 
					new FileToInject[] { 
						new FileToInject(FACETS_CERLDLG_TRANSLATOR, true)
					};
			}
		}

	}
}
