/*
 * Contract for an adapter: a design component that owns a ControlList, carries timeout, matching,
 * recording and monitoring settings, provides targets, synchronized invoke and Xray hosting, and
 * raises AdapterLostFocus.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using RaltaRix;
using RaltaRix.ApplicationFramework;
using RaltaRix.Automation;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.DynamicMembers;
using RaltaRix.Security;
using RaltaRix.Serialization;
using RaltaRix.Serialization.CodeDom;
using RaltaRix.Adapters.Xray;

namespace RaltaRix.Adapters
{
	[ComponentIndexService]
	public interface IAdapter : IDesignComponent, IReferenceService, IExtenderProvider, IPostDeserialization,
		IPostInitialization, IDeserializationCallback, IPostRuntimeDeserialization, ICodeDomDataProvider,
		IExtenderProviderService, IDynamicMemberProvider, IDynamicEventHandler, IDynamicMethodHandler,
		IDynamicPropertyHandler, ITargetProvider, ISynchronizeInvoke, IXrayHost
	{
		bool ApplyTimeoutToAllControls{get; set;}

		int ControlTimeout {get; set;} 

		bool EnableMatchInProcess {get; set;}

		bool IgnoreMainBrowser {get; set;}

		bool IgnoreJavaScriptFrames { get; set; }

		bool RecordingEnabled { get; set; }

		ControlList Controls { get; }

		string Extender { get; set; }

		bool IsStopping {get;}

		bool IsUWA {get;}

		MonitorEventsMode MonitorEventsMode {get; set;}

		string FriendlyName { get; set; }

		/// <summary>
		/// A second ITargetProvider besides the adapter itself, which also implements
		/// ITargetProvider.
		/// </summary>
		ITargetProvider AlternateTargetProvider { get; }
		bool EnableMultipleTargetsIndicator { get; }

		IControl GetDescendant(string name);
		void RaiseException(IDesignComponent component, Exception exception);
		bool ShouldMatchInProcess(IControl control);

		/// <summary>
		/// Handlers receive the sender and an AdapterLostFocusEventArgs.
		/// </summary>
		event AdapterLostFocusEventHandler AdapterLostFocus;
		void AddBuildReference(string reference);
		void AddFileReference(string reference);
		/// <summary>
		/// Returns a pass or fail result and hands back a warning text through the out parameter.
		/// </summary>
		bool ValidateConfiguration(out string warningMessage);
	}
}
