using System;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

using RaltaRix.Adapters.RENDABEX.Targets;

namespace RaltaRix.Adapters.RENDABEX
{
	/// <summary>
	/// Target factory for RENDABEX virtual controls.
	/// </summary>
	[TargetFactory("RENDABEX Factory", "xBOICCMFC.OCX", "RaltaRix.Translators.RENDABEX.x32.dll")]
	public class RENDABEXTargetFactory : BaseVirtualTargetFactory
	{
		/// <summary>
		/// The RENDABEX Translator to use when attaching to RENDABEX.
		/// </summary>
		private const string RENDABEX_TRANSLATOR = "RaltaRix.Translators.RENDABEX.dll";
		
		/// <summary>
		/// The 32-bit RENDABEX Translator.
		/// </summary>
		private const string RENDABEX_TRANSLATOR_32 = "RaltaRix.Translators.RENDABEX.x32.dll";
		
		private const string RENDABEXCommonListCtrlType = "RENDABEXCommonListCtrl_CONTROL";
		private const string RENDABEXListCtrlType = "RENDABEXListCtrl_CONTROL";
		private const string CSGCMGridCtrlType = "CSGCMGridCtrl_CONTROL";
		private const string CSGMRGridCtrlType = "CSGMRGridCtrl_CONTROL";
		private const string RENDABEXTreeListType = "RENDABEXTreeList_CONTROL";

		[MemberVisibility(MemberVisibilityLevel.Infrastructure)]
		public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
		{
			// Initialized return value
			ITarget target = null;

			IWindow window = defaultTarget as IWindow;
			if (window == null) return null;
			if (window.WindowType != WindowType.Native) return null;

			string virtualType = GetVirtualWindowTypeName(window);

			if (virtualType.Equals(RENDABEXCommonListCtrlType))
			{
				target = this.TargetContainer.CreateTarget(typeof(RENDABEXCommonListCtrlTarget));
				RENDABEXCommonListCtrlTarget tgt = target as RENDABEXCommonListCtrlTarget;
				if (tgt != null)
				{
					tgt.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.MatchingOnly);
					tgt.InitializeVirtual();

					Diagnostic.TraceVerbose("RENDABEXTargetFactory.CreateTarget: RENDABEXCommonListCtrlTarget HWND:" + window.Handle.ToString("X8"));
				}
			}
			else if (virtualType.Equals(RENDABEXListCtrlType))
			{
				target = this.TargetContainer.CreateTarget(typeof(RENDABEXListCtrlTarget));
				RENDABEXListCtrlTarget tgt = target as RENDABEXListCtrlTarget;
				if (tgt != null)
				{
					tgt.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.MatchingOnly);
					tgt.InitializeVirtual();

					Diagnostic.TraceVerbose("RENDABEXTargetFactory.CreateTarget: RENDABEXListCtrlTarget HWND:" + window.Handle.ToString("X8"));
				}
			}
			else if (virtualType.Equals(CSGCMGridCtrlType))
			{
				target = this.TargetContainer.CreateTarget(typeof(CSGCMGridCtrlTarget));
				CSGCMGridCtrlTarget tgt = target as CSGCMGridCtrlTarget;
				if (tgt != null)
				{
					tgt.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.MatchingOnly);
					tgt.InitializeVirtual();

					Diagnostic.TraceVerbose("RENDABEXTargetFactory.CreateTarget: CSGCMGridCtrlTarget HWND:" + window.Handle.ToString("X8"));
				}
			}
			else if (virtualType.Equals(CSGMRGridCtrlType))
			{
				target = this.TargetContainer.CreateTarget(typeof(CSGMRGridCtrlTarget));
				CSGMRGridCtrlTarget tgt = target as CSGMRGridCtrlTarget;
				if (tgt != null)
				{
					tgt.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.MatchingOnly);
					tgt.InitializeVirtual();

					Diagnostic.TraceVerbose("RENDABEXTargetFactory.CreateTarget: CSGMRGridCtrlTarget HWND:" + window.Handle.ToString("X8"));
				}
			}
			else if (virtualType.Equals(RENDABEXTreeListType))
			{
				target = this.TargetContainer.CreateTarget(typeof(RENDABEXTreeListTarget));
				RENDABEXTreeListTarget tgt = target as RENDABEXTreeListTarget;
				if (tgt != null)
				{
					tgt.Initialize(window.Handle, VirtualBroker, InvokeManager, GenericEventsSupport.MatchingOnly);
					tgt.InitializeVirtual();

					Diagnostic.TraceVerbose("RENDABEXTargetFactory.CreateTarget: RENDABEXTreeListTarget HWND:" + window.Handle.ToString("X8"));
				}
			}
			return target;
		}

		/// <summary>
		/// Called after CreateTarget in order to allow the target factory to initialize
		/// the target.
		/// </summary>
		public override void Initialize(ITarget target)
		{
			base.Initialize(target);
			this.Adapter.AddFileReference(PathEx.FixAssemblyName(RENDABEX_TRANSLATOR, false));
		}

		protected override FileToInject[] VirtualTranslatorFilesToInject
		{
			get
			{
				return new FileToInject[] { new FileToInject(RENDABEX_TRANSLATOR, true)};
			}
		}
	}
}
