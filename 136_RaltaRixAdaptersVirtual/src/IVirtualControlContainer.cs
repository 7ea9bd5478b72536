using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Windows;
using Torrovio.Xray;

namespace RaltaRix.Adapters.Virtual
{
	/// <summary>
	/// A window of the application that holds virtual controls: it creates the virtual targets for the
	/// virtual interfaces the broker hands over, keeps them, passes their input on, and reports when they
	/// come and go; it parses and processes the window messages of its virtual controls (ICustomMessageHandler).
	/// VirtualControlContainer and InternetExplorerServerVirtualContainer implement it.
	/// </summary>
	public interface IVirtualControlContainer : IWindow, ICustomMessageHandler
	{
		/// <summary>Occurs when a virtual target of the container is created.</summary>
		event GeneralVirtualTargetEventHandler TargetCreated;

		/// <summary>Occurs when a virtual target of the container is destroyed.</summary>
		event GeneralVirtualTargetEventHandler TargetDestroyed;

		/// <summary>The generic events that the child controls of the container raise.</summary>
		GenericEventsSupport ChildControlGenericEventsSupport { get; }

		/// <summary>Creates and keeps the virtual targets of the container.</summary>
		VirtualControlContainerHelper ContainerHelper { get; }

		/// <summary>The virtual targets the container holds.</summary>
		IList<ITarget> VirtualTargets { get; }

		/// <summary>Marshals calls to the thread that owns the container.</summary>
		ISynchronizeInvoke SynchronizeInvoke { get; }

		/// <summary>Whether a virtual target whose parent cannot be found yet is parented to the container itself
		/// (else it waits in the orphan list for its parent).</summary>
		bool ParentOrphanTargetsToRoot { get; }

		/// <summary>Name of the native window class of the container.</summary>
		string NativeWindowName { get; }

		/// <summary>Handle of the window the broker sends its invoke messages to.</summary>
		IntPtr GetInvokeManagerWindowHandle();

		void OnTargetCreated(VirtualTargetEventArgs args);
		void OnTargetDestroyed(VirtualTargetEventArgs args);

		/// <summary>The target of a virtual interface; with getProcessedTargetOnly, only one already processed.</summary>
		ITarget GetVirtualTargetForVirtualInterface(object virtualInterface, bool getProcessedTargetOnly = false);

		/// <summary>The target of a virtual interface that runs in this process, created from its metadata.</summary>
		ITarget GetVirtualTargetForLocalVirtualInterface(object localVirtualInterface, RaltaRix.Virtual.Interfaces.IVirtualInterfaceMetadata metadata);

		Rectangle GetScreenRectangle(ITarget target);
		bool GetVisible(ITarget target);
		IntPtr GetHandle(ITarget target);

		/// <summary>Sends keys to a virtual control of the container; false if they could not be sent.</summary>
		bool SendKeysForControl(VirtualControl control, string keys, bool focus);

		void RaiseException(Exception ex);
		void DestroyVirtualTarget(VirtualObject target);
	}
}
