/*
 * Picks a specialised automation target for a child window from its real class name and, for most
 * classes, from a type string returned by GetVirtualWindowTypeName. CreateTarget asks
 * TargetContainer for the target type and then initializes it. Broker-backed targets get
 * Initialize with the handle, VirtualBroker and InvokeManager, followed by InitializeVirtual. The
 * list-view and tree-view targets take only the handle. Initialize and
 * VirtualTranslatorFilesToInject name the same translator assembly, once as a file reference and
 * once as a file to inject.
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
	/// Registers the factory with a pattern used in regex mode, so "^cerlctl.*" matches any text
	/// that begins with cerlctl; the x32 translator assembly is listed as its extra file.
	/// </summary>
	[TargetFactory("Facets CerlCtl Factory", @"^cerlctl.*", TextMatchMode.Regex, new string[] { "RaltaRix.Translators.Facets.CerlCtl.x32.dll" })]
	public class FacetsCerlCtlTargetFactory : RaltaRix.Adapters.Virtual.BaseVirtualTargetFactory
	{
		private const string FACETS_TRANSLATOR = "RaltaRix.Translators.Facets.CerlCtl.dll";
		private const string FACETS_TRANSLATOR_32 = "RaltaRix.Translators.Facets.CerlCtl.x32.dll";
	
		// The class-name constants are compared against the upper-cased real class name, so they
		// are written in capitals and match whatever case the window reports.
		private const string MFC_WINDOW_CLASS = "AFXWND";
		private const string MFC_TOOLBAR_WINDOW_CLASS = "AFX:TOOLBAR";
		private const string TABULAR_COMBO_TYPE = "CER_TABULAR_COMBO";
		private const string LISTTEXT_TYPE = "CER_FMT_LISTTEXT";
		private const string TOOLBAR_WF_TYPE = "CER_TOOLBAR_WF";
		private const string FMT_TEXT_TYPE = "CER_FMT_TEXT";
		
		// Listview Windows
		private const string LISTVIEW_WINDOW_CLASS = "SYSLISTVIEW32";
		private const string WARNING_LISTCTRL_TYPE = "WARNING_LISTCTRL";
		
		// treeview window
		private const string TREEVIEW_WINDOW_CLASS = "SYSTREEVIEW32";
				
		// Returns null unless defaultTarget is an IWindow of type Child. For a child window,
		// classes starting with AFXWND or AFX:TOOLBAR, or equal to SYSLISTVIEW32, also need a
		// matching type string. SYSTREEVIEW32 always gets a tree-view target.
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
				// For example, a class name of "AfxWnd42" becomes "AFXWND42" and takes the first
				// branch.
				string className = window.RealWindowClassName.ToUpper();
				// Used only in trace messages; a handle of 4096 is written as "1000".
				string hwnd = window.Handle.ToInt32().ToString("X");
				Diagnostic.TraceInfo("FacetsCerlCtlTargetFactory: HWND:" + hwnd + " realClassName:" + className);
				if (className.StartsWith(MFC_WINDOW_CLASS))
				{
					string windowType = GetVirtualWindowTypeName(window);
					Diagnostic.TraceInfo("FacetsCerlCtlTargetFactory: HWND:" + hwnd + " typeString:" + windowType);
					
					if (windowType.Equals(TABULAR_COMBO_TYPE))
					{
						VirtualTarget = TargetContainer.CreateTarget(typeof(RaltaRix.Adapters.Facets.Targets.TabularComboTarget));
                        RaltaRix.Adapters.Facets.Targets.TabularComboTarget CerlCtlTabularComboTarget = VirtualTarget as RaltaRix.Adapters.Facets.Targets.TabularComboTarget;
                        if (CerlCtlTabularComboTarget != null)
                        {
                            // Every broker-backed branch uses the same two steps: Initialize with
                            // the handle, broker, invoke manager and Standard event support, then
                            // InitializeVirtual.
                            CerlCtlTabularComboTarget.Initialize(
                                window.Handle, this.VirtualBroker, this.InvokeManager, GenericEventsSupport.Standard);

                            CerlCtlTabularComboTarget.InitializeVirtual();
						    Diagnostic.TraceInfo("TabularComboTarget created for Hwnd:" + hwnd);
						}
					}
					else if (windowType.Equals(LISTTEXT_TYPE))
					{
						VirtualTarget = TargetContainer.CreateTarget(typeof(RaltaRix.Adapters.Facets.Targets.FmtListTextTarget));
                        RaltaRix.Adapters.Facets.Targets.FmtListTextTarget CerlCtlListTextTarget = VirtualTarget as RaltaRix.Adapters.Facets.Targets.FmtListTextTarget;
                        if (CerlCtlListTextTarget != null)
                        {
                            CerlCtlListTextTarget.Initialize(
                                window.Handle, this.VirtualBroker, this.InvokeManager, GenericEventsSupport.Standard);

                            CerlCtlListTextTarget.InitializeVirtual();
						    Diagnostic.TraceInfo("FmtListTextTarget created for Hwnd:" + hwnd);
						}
					}
					else if (windowType.Equals(FMT_TEXT_TYPE))
					{
						VirtualTarget = TargetContainer.CreateTarget(typeof(RaltaRix.Adapters.Facets.Targets.FmtTextTarget));
                        RaltaRix.Adapters.Facets.Targets.FmtTextTarget CerlCtlTextTarget = VirtualTarget as RaltaRix.Adapters.Facets.Targets.FmtTextTarget;
                        if (CerlCtlTextTarget != null)
                        {
                            CerlCtlTextTarget.Initialize(
                                window.Handle, this.VirtualBroker, this.InvokeManager, GenericEventsSupport.Standard);

                            CerlCtlTextTarget.InitializeVirtual();
						    Diagnostic.TraceInfo("FmtText created for Hwnd:" + hwnd);
						}
					}

				}
				else if (className.StartsWith(MFC_TOOLBAR_WINDOW_CLASS))
				{
					// "AFX:TOOLBAR" differs from "AFXWND" at the fourth character, so the two
					// prefix branches never overlap and their order does not matter.
					string windowType = GetVirtualWindowTypeName(window);
					Diagnostic.TraceInfo("FacetsCerlCtlTargetFactory: HWND:" + hwnd + " typeString:" + windowType);
					
					if (windowType.Equals(TOOLBAR_WF_TYPE))
					{
						VirtualTarget = TargetContainer.CreateTarget(typeof(RaltaRix.Adapters.Facets.Targets.ToolBarWfTarget));
                        RaltaRix.Adapters.Facets.Targets.ToolBarWfTarget CerlCtlToolBarWfTarget = VirtualTarget as RaltaRix.Adapters.Facets.Targets.ToolBarWfTarget;
						if (CerlCtlToolBarWfTarget != null)
						{
                            CerlCtlToolBarWfTarget.Initialize(
                                window.Handle, this.VirtualBroker, this.InvokeManager, GenericEventsSupport.Standard);

                            CerlCtlToolBarWfTarget.InitializeVirtual();
						    Diagnostic.TraceInfo("ToolBarWf created for Hwnd:" + hwnd);
						}
					}
				}
				else if (className.Equals(LISTVIEW_WINDOW_CLASS))
				{
					string windowType = GetVirtualWindowTypeName(window);
					if (windowType.Equals(WARNING_LISTCTRL_TYPE))
					{
						VirtualTarget = TargetContainer.CreateTarget(typeof(RaltaRix.Adapters.Facets.Targets.WarningListCtrlTarget));
                        RaltaRix.Adapters.Facets.Targets.WarningListCtrlTarget CerlCtlWarningListCtrlTarget = VirtualTarget as RaltaRix.Adapters.Facets.Targets.WarningListCtrlTarget;
						if (CerlCtlWarningListCtrlTarget != null)
						{
							CerlCtlWarningListCtrlTarget.Initialize(window.Handle);
						    Diagnostic.TraceInfo("WarningListCtrlTarget created for Hwnd:" + hwnd);
						}
					}
				}
				else if (className.Equals(TREEVIEW_WINDOW_CLASS))
				{
						// Tree views skip the type-string lookup: every child window whose class
						// is exactly SYSTREEVIEW32 gets a FacetsTreeViewTarget that is initialized
						// with its handle only.
						VirtualTarget = TargetContainer.CreateTarget(typeof(RaltaRix.Adapters.Facets.Targets.FacetsTreeViewTarget));
                        RaltaRix.Adapters.Facets.Targets.FacetsTreeViewTarget CerlCtlTreeViewTarget = VirtualTarget as RaltaRix.Adapters.Facets.Targets.FacetsTreeViewTarget;
						if (CerlCtlTreeViewTarget != null)
						{
							CerlCtlTreeViewTarget.Initialize(window.Handle);
						    Diagnostic.TraceInfo("FacetsTreeViewTarget created for Hwnd:" + hwnd);
						}
				}

			}
			// Null when no class or type rule matched, or when TargetContainer returned no target.
			return VirtualTarget;
		}
		
		// Runs base initialization first, then registers the translator assembly on Adapter,
		// passing the name through PathEx.FixAssemblyName with false.
		public override void Initialize(ITarget target)
		{
			base.Initialize(target);
			Adapter.AddFileReference(PathEx.FixAssemblyName(FACETS_TRANSLATOR, false));
		}
		
		/// <summary>
		/// Gets the broker files that this adapter depends on.
		/// </summary>
		/// <value>An array of files to inject.</value>
		protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			// Builds a new one-element array on each read, so no caller can change the list that
			// another caller sees.
			get
			{
				return 
					new FileToInject[] { 
						new FileToInject(FACETS_TRANSLATOR, true)
					};
			}
		}

	}
}
