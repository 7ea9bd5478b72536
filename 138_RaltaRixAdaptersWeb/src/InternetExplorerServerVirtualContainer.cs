using System;
using System.Collections.Generic;
using System.Windows.Forms;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using Torrovio.Remoting;
using RaltaRix.Virtual.Interfaces;
using System.Drawing;
using RaltaRix.TypeManagement;
using Torrovio.Remoting.InvokeStructs;
using Torrovio.Remoting.Invocations;
using System.ComponentModel;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using Torrovio.Xray;
using System.ComponentModel.Design;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Browser server window that also acts as a container for virtual controls. Message parsing
	/// and target lifetime are handed to a VirtualControlContainerHelper.
	/// </summary>
	public class InternetExplorerServerVirtualContainer : InternetExplorerServer, IVirtualControlContainer
	{
		protected VirtualControlContainerHelper mContainerHelper;
		protected IVirtualBroker mBroker;

		protected bool mIsDisposing = false;
		protected IpcUri mUri;

		/// <summary>
		/// The helper exists only after Initialize, so members that use mContainerHelper need
		/// Initialize to have run first.
		/// </summary>
		public override void Initialize(IntPtr hwnd)
		{
			base.Initialize(hwnd);
			this.mContainerHelper = new VirtualControlContainerHelper(this);
		}

		protected virtual Type GetInterfaceType()
		{
			return typeof(IVirtualBroker);
		}

		/// <summary>
		/// This event is raised when a target object is created OTHER than finding and locating
		/// an existing object. This can occur after an action has been performed, such as when
		/// a ComboBox item is selected, a ComboBox opens.
		/// </summary>
		public event GeneralVirtualTargetEventHandler TargetCreated
		{
			add
			{
				this.AddEventHandler(TARGET_CREATED_EVENT, value);
			}
			remove
			{
				this.RemoveEventHandler(TARGET_CREATED_EVENT, value);
			}
		}
		/// <summary>
		/// Key for this event's handler list; each event needs its own distinct object.
		/// </summary>
		protected static readonly object TARGET_CREATED_EVENT = new object();

		/// <summary>
		/// This event is raised when a target object is destroyed. This can occur during and
		/// after an action has been performed, such as when closing a window or closing a
		/// combo box.
		/// </summary>
		public event GeneralVirtualTargetEventHandler TargetDestroyed
		{
			add
			{
				this.AddEventHandler(TARGET_DESTROYED_EVENT, value);
			}
			remove
			{
				this.RemoveEventHandler(TARGET_DESTROYED_EVENT, value);
			}
		}
		protected static readonly object TARGET_DESTROYED_EVENT = new object();

		#region IVirtualControlContainer Members

		public GenericEventsSupport ChildControlGenericEventsSupport
		{
			get
			{
				return GenericEventsSupport.Native;
			}
		}

		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.PRIVATE)]
		public VirtualControlContainerHelper ContainerHelper
		{
			get { return mContainerHelper; }
		}

		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.PRIVATE)]
		public virtual IList<ITarget> VirtualTargets
		{
			get
			{
				return this.mContainerHelper.Targets;
			}
		}

		#region IWindow implementation
		/// <summary>
		/// Always null: this container supplies no separate highlighting window.
		/// </summary>
		public IWindow HighlightingWindow
		{
			get
			{
				return null;
			}
		}

		#endregion

		/// <summary>
		/// Invokes are marshalled through the owning process.
		/// </summary>
		public System.ComponentModel.ISynchronizeInvoke SynchronizeInvoke
		{
			get
			{
				return this.Process;
			}
		}

		public virtual IntPtr GetInvokeManagerWindowHandle()
		{
			return this.Handle;
		}

		[DisplayName("(NativeWindowName)")]
		public string NativeWindowName
		{
			get
			{
				return this.RealWindowClassName;
			}
		}

		public virtual void OnTargetCreated(VirtualTargetEventArgs args)
		{
			FireEvent(TARGET_CREATED_EVENT, args);
		}

		public virtual void OnTargetDestroyed(VirtualTargetEventArgs args)
		{
			FireEvent(TARGET_DESTROYED_EVENT, args);
		}

		/// <summary>
		/// Targets whose parent target is not known are parented to this container, as VirtualControlContainer does.
		/// </summary>
		[Browsable(false)]
		public virtual bool ParentOrphanTargetsToRoot
		{
			get { return true; }
		}

		/// <summary>
		/// Gets the target of a virtual interface: the tracked one (or, unless getProcessedTargetOnly, the
		/// enqueued one); if there is none and getProcessedTargetOnly is false, the target created for it.
		/// </summary>
		[Browsable(false)]
		public virtual ITarget GetVirtualTargetForVirtualInterface(object virtualInterface, bool getProcessedTargetOnly = false)
		{
			if (virtualInterface == null) return null;

			IpcUri uri = RaltaRixIPCProxy.GetUri(virtualInterface);
			IpcUri parentUri = RaltaRixIPCProxy.GetParentUri(virtualInterface);

			ITarget result = this.mContainerHelper.GetVirtualObject(uri);
			if (result == null)
			{
				result = this.mContainerHelper.GetEnqueuedVirtualObject(uri);
				if (result != null && getProcessedTargetOnly)
					result = null;
				else if (result == null && !getProcessedTargetOnly)
				{
					Type targetType = RaltaRixIPCProxy.GetAssociatedVirtualTargetType(virtualInterface);
					if (targetType == null)
						throw new Torrovio.Exceptions.BaseApplicationException(string.Format("Could not find associated target type from interface {0}", virtualInterface));
					string nativeTypeName = RaltaRixIPCProxy.GetNativeTypeName(virtualInterface);
					string nativeVersion = RaltaRixIPCProxy.GetNativeVersion(virtualInterface);

					Type expressType = this.mContainerHelper.GetExpressTranslatorTargetType(nativeTypeName, nativeVersion);
					if (expressType != null)
						targetType = expressType;

					result = this.mContainerHelper.CreateTargetFromVirtualInterface(uri, parentUri, targetType, virtualInterface, nativeTypeName, nativeVersion);
				}
			}
			return result;
		}

		/// <summary>
		/// Creates the target of a local virtual interface from its metadata and notes it there.
		/// </summary>
		[Browsable(false)]
		public ITarget GetVirtualTargetForLocalVirtualInterface(object localVirtualInterface, IVirtualInterfaceMetadata metadata)
		{
			if (localVirtualInterface == null || metadata == null)
				return null;

			Type targetType = TypeResolutionService.GetType(metadata.VirtualTargetTypeName);
			ITarget target = this.mContainerHelper.CreateTargetFromVirtualInterface(metadata.Uri, metadata.ParentUri, targetType, localVirtualInterface, metadata.NativeTypeName, metadata.NativeVersion);
			metadata.Target = target;
			return target;
		}

		/// <summary>
		/// Returns the Screen Rectangle of the specified target. In this instance
		/// returns the current screen rectangle.
		/// </summary>
		/// <param name="target">The Target to get the screen rectangle for.</param>
		/// <returns>The target's screen rectangle coordinates.</returns>
		public Rectangle GetScreenRectangle(ITarget target)
		{
			return ScreenRectangle;
		}

		/// <summary>
		/// These per-target queries ignore the target and answer for the whole server window, as
		/// GetScreenRectangle does.
		/// </summary>
		public bool GetVisible(ITarget target)
		{
			return Visible;
		}

		public IntPtr GetHandle(ITarget target)
		{
			return Handle;
		}

		/// <summary>
		/// Always returns false; this container sends no keys itself.
		/// </summary>
		public virtual bool SendKeysForControl(VirtualControl control, String keys, bool focus)
		{
			return false;
		}

		public void RaiseException(Exception ex)
		{
			this.Process.RaiseException(ex);
		}

		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.PRIVATE)]
		public void DestroyVirtualTarget(VirtualObject target)
		{
			// A null target is ignored.
			if (target != null)
				mContainerHelper.DestroyTarget(target);
		}

		[MemberVisibility(MemberVisibilityLevel.PRIVATE)]
		public object ParseMessage(ref Message message, bool queueing, ref IdleChange idleChange)
		{
			return mContainerHelper.ParseMessage(ref message, queueing, ref idleChange);
		}

		[MemberVisibility(MemberVisibilityLevel.PRIVATE)]
		public void ProcessDequeuedMessage(object messageData, ref IdleChange idleChange)
		{
			mContainerHelper.ProcessMessage(messageData, false, null, ref idleChange);
		}
		#endregion

		/// <summary>
		/// The server itself is returned as the handler for custom window messages.
		/// </summary>
		protected override ICustomMessageHandler GetCustomMessageHandler()
		{
			return this;
		}

		/// <summary>
		/// Targets are destroyed before the base dispose runs. This is skipped on the finaliser
		/// path and when Initialize never built the helper.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && mContainerHelper != null)
			{
				mContainerHelper.DestroyTargets();
			}
			base.Dispose(disposing);
		}
	}
}
