using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Threading;
using System.Threading.Tasks;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Adapters.Targets;
using Newtonsoft.Json;
using Torrovio.RaltaRix.Applications.Models;

namespace RaltaRix.Adapters
{
	/// <summary>
	/// Base of every automation control. Holds the control tree (Parent, Controls), the attachment to a
	/// target (Attach, Detach, AttachTarget, DetachTarget), the created state with its Created and
	/// Destroyed events, and the event handler list that hooks target events only while a control
	/// event has handlers.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	public abstract class ControlBase : DesignComponent, IControl, IControlBase, IDynamicEventHandler, IDynamicMethodHandler, IDynamicPropertyHandler, IMatchStateControl
	{
		/// <summary>Milliseconds a control waits for its target unless told otherwise.</summary>
		public const int DEFAULT_TIMEOUT = 30000;

		[EventName("Created")]
		protected static readonly object CreatedEvent = new object();

		[EventName("Destroyed")]
		protected static readonly object DestroyedEvent = new object();

		[EventName("Initialized")]
		protected static readonly object InitializedEvent = new object();

		private readonly object mSyncRoot = new object();

		/// <summary>The lock held while the target is attached or detached; subclasses take it to change their target hooks.</summary>
		protected object TargetSynchronizationObject
		{
			get { return mSyncRoot; }
		}
		private IControl mParent;
		private ITarget mTarget;
		private ControlList mControls;
		private DynamicMemberCollection mDynamicMembers;
		private ControlExtenderHelper mExtenderHelper;
		private string mExtender;
		private bool mIsCreated;
		private readonly ManualResetEvent mCreatedHandle = new ManualResetEvent(false);
		private int mTimeout = DEFAULT_TIMEOUT;
		private IAdapter mAdapter;

		#region Tree

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual IControl Parent
		{
			get { return mParent; }
			set { mParent = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual ControlList Controls
		{
			get
			{
				if (mControls == null)
					mControls = new ControlList(this);
				return mControls;
			}
		}

		/// <summary>
		/// The adapter of the control tree: the one set on this control, else the parent's, else the
		/// one the site offers as a service.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual IAdapter Adapter
		{
			get
			{
				if (mAdapter != null)
					return mAdapter;
				if (Parent != null)
					return Parent.Adapter;
				return Site?.GetService(typeof(IAdapter)) as IAdapter;
			}
			set { mAdapter = value; }
		}

		/// <summary>True for a control that only groups others and never attaches to a target.</summary>
		[Browsable(false)]
		public virtual bool IsPlaceHolder
		{
			get { return false; }
		}

		#endregion

		#region Target

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual ITarget Target
		{
			get { return mTarget; }
		}

		[Browsable(false)]
		public object TargetObject
		{
			get { return Target; }
		}

		[Browsable(false)]
		public IDesignComponent DesignComponent
		{
			get { return this; }
		}

		[Browsable(false)]
		public virtual bool IsCreated
		{
			get { return mIsCreated; }
		}

		/// <summary>Waits up to <see cref="Timeout"/> ms for the control to be created.</summary>
		/// <returns>Whether the control is created.</returns>
		public bool WaitForCreate()
		{
			return WaitForCreate(Timeout);
		}

		/// <summary>Waits up to the given ms for the control to be created.</summary>
		/// <returns>Whether the control is created.</returns>
		public virtual bool WaitForCreate(int milliseconds)
		{
			if (IsCreated)
				return true;
			mCreatedHandle.WaitOne(milliseconds);
			return IsCreated;
		}

		[Browsable(false)]
		public virtual bool CanMatch
		{
			get { return !IsPlaceHolder; }
		}

		[DefaultValue(DEFAULT_TIMEOUT)]
		[Category("Behavior")]
		[Description("Milliseconds the control waits for its target.")]
		public virtual int Timeout
		{
			get { return mTimeout; }
			set
			{
				if (value < 0)
					throw new ArgumentOutOfRangeException(nameof(value));
				mTimeout = value;
			}
		}

		[DefaultValue(MaskEventOption.Inherit)]
		public virtual MaskEventOption MaskEventText { get; set; }

		[DefaultValue(MaskEventOption.Inherit)]
		public virtual MaskEventOption MaskEventValue { get; set; }

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool ForwardObjectExplorerEvent { get; set; } = true;

		[DefaultValue(false)]
		[Category("Behavior")]
		[Description("Whether the control lets go of its target when the target is hidden.")]
		public virtual bool UnmatchOnHidden { get; set; }

		/// <summary>Whether the designer shows the control without children even where its target could hold some.</summary>
		[Browsable(false)]
		[DefaultValue(false)]
		public virtual bool TreatAsNonContainer { get; set; }

		/// <summary>Type name of the express connector that drives this control at design time.</summary>
		[Browsable(false)]
		public string UIConnectorType { get; set; }

		/// <summary>
		/// Attaches the control to the target and raises Created. A control that is already attached
		/// to the target stays so; one attached to another target is detached first.
		/// </summary>
		public virtual bool Attach(ITarget target)
		{
			if (target == null || target.IsDisposed || !CanMatch)
				return false;

			lock (mSyncRoot)
			{
				if (mTarget == target)
					return true;
				if (mTarget != null)
					Detach(false);

				AttachTarget(target);
				AttachControls(target);
			}

			OnCreated(EventArgs.Empty);
			NotifyMatchingService();
			return true;
		}

		/// <summary>Sets the target without matching: the control takes the target as it is.</summary>
		public virtual void Initialize(ITarget target)
		{
			if (target == null)
				throw new ArgumentNullException(nameof(target));
			lock (mSyncRoot)
			{
				if (mTarget != null)
					DetachTarget();
				AttachTarget(target);
			}
			OnInitialized(EventArgs.Empty);
		}

		/// <summary>Detaches the control, and its children, and raises Destroyed.</summary>
		public virtual void Detach()
		{
			Detach(true);
		}

		public virtual void Detach(bool destroyControl)
		{
			ITarget target;
			lock (mSyncRoot)
			{
				target = mTarget;
				if (target == null)
					return;
				DetachControls();
				DetachTarget();
			}

			if (destroyControl)
				OnDestroyed(new ControlDestroyedEventArgs(!target.IsDisposed));
			else
				ResetCreatedState();
			NotifyMatchingService();
		}

		/// <summary>
		/// Links control and target both ways, then hooks the target events that have handlers.
		/// </summary>
		protected virtual void AttachTarget(ITarget target)
		{
			mTarget = target;
			target.Attach(this);
			RegisterEvents();
		}

		/// <summary>Undoes AttachTarget.</summary>
		protected virtual void DetachTarget()
		{
			ITarget target = mTarget;
			if (target == null)
				return;
			UnregisterEvents();
			mTarget = null;
			if (target.Control == this)
				target.Detach();
		}

		/// <summary>Attaches the child controls to the children of the target; the base has none to match.</summary>
		protected virtual void AttachControls(ITarget target)
		{
		}

		/// <summary>Detaches the child controls.</summary>
		protected virtual void DetachControls()
		{
			foreach (IControl control in Controls.ToArray())
				control.Detach();
		}

		/// <summary>Hooks the target events for which the control has handlers.</summary>
		protected virtual void RegisterEvents()
		{
		}

		/// <summary>Unhooks what RegisterEvents hooked.</summary>
		protected virtual void UnregisterEvents()
		{
		}

		/// <summary>Returns the target, or throws when the control is not attached to one.</summary>
		protected virtual ITarget VerifyTarget()
		{
			ITarget target = Target;
			if (target == null || target.IsDisposed)
				throw new Torrovio.Exceptions.BaseApplicationException(string.Format("The control {0} is not created.", Name));
			return target;
		}

		/// <summary>Returns the target; without one, throws when throwIfNotCreated is set and returns null otherwise.</summary>
		protected virtual ITarget VerifyTarget(bool throwIfNotCreated)
		{
			if (throwIfNotCreated)
				return VerifyTarget();

			ITarget target = Target;
			return target == null || target.IsDisposed ? null : target;
		}

		/// <summary>Tells the design-time matching status which controls are matched.</summary>
		public virtual void NotifyMatchingService()
		{
			var statusService = MatchingStatusService;
			if (statusService == null)
				return;
			if (IsCreated)
				statusService.Matched(this);
			else
				statusService.UnMatched(this);
		}

		protected virtual Torrovio.RaltaRix.Services.IMatchingStatusService MatchingStatusService
		{
			get { return GetService(typeof(Torrovio.RaltaRix.Services.IMatchingStatusService)) as Torrovio.RaltaRix.Services.IMatchingStatusService; }
		}

		protected virtual ITypeResolutionService TypeResolutionService
		{
			get { return GetService(typeof(ITypeResolutionService)) as ITypeResolutionService; }
		}

		[Browsable(false)]
		public bool IsDisposed { get; private set; }

		protected override void Dispose(bool disposing)
		{
			if (disposing && !IsDisposed)
			{
				Detach();
				mExtenderHelper = null;
			}
			IsDisposed = true;
			base.Dispose(disposing);
		}

		#endregion

		#region Created state

		[Description("Occurs when the control is attached to its target.")]
		public event EventHandler Created
		{
			add { AddEventHandler(CreatedEvent, value); }
			remove { RemoveEventHandler(CreatedEvent, value); }
		}

		[Description("Occurs when the control loses its target.")]
		public event EventHandler<ControlDestroyedEventArgs> Destroyed
		{
			add { AddEventHandler(DestroyedEvent, value); }
			remove { RemoveEventHandler(DestroyedEvent, value); }
		}

		[Description("Occurs when the control takes a target without matching.")]
		public event EventHandler Initialized
		{
			add { AddEventHandler(InitializedEvent, value); }
			remove { RemoveEventHandler(InitializedEvent, value); }
		}

		/// <summary>Set while the control is created; reset when it loses or changes its target.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public WaitHandle WaitHandle
		{
			get { return mCreatedHandle; }
		}

		protected virtual void OnInitialized(EventArgs args)
		{
			FireEvent(InitializedEvent, args);
		}

		protected virtual void OnCreated(EventArgs args)
		{
			mIsCreated = true;
			mCreatedHandle.Set();
			FireEvent(CreatedEvent, args);
		}

		/// <summary>
		/// Resets the created state, then raises Destroyed: asynchronously while the target still
		/// exists, at once otherwise.
		/// </summary>
		protected virtual void OnDestroyed(ControlDestroyedEventArgs args)
		{
			ResetCreatedState();
			if (args.TargetIsCreated)
				FireEventAsynchronously(DestroyedEvent, args);
			else
				FireEvent(DestroyedEvent, args);
		}

		protected void ResetCreatedState()
		{
			mIsCreated = false;
			mCreatedHandle.Reset();
		}

		#endregion

		#region Events

		protected void AddEventHandler(object key, Delegate value)
		{
			Events.AddHandler(key, value);
		}

		protected void RemoveEventHandler(object key, Delegate value)
		{
			Events.RemoveHandler(key, value);
		}

		/// <summary>
		/// Adds a handler; the first handler of the event hooks the target event through
		/// attachTargetEvent, when the control is attached (RegisterEvents does so on a later attach).
		/// </summary>
		protected void AddEventHandler(object key, Delegate value, System.Windows.Forms.MethodInvoker attachTargetEvent)
		{
			lock (mSyncRoot)
			{
				bool first = Events[key] == null;
				Events.AddHandler(key, value);
				if (first && Events[key] != null && Target != null)
					attachTargetEvent?.Invoke();
			}
		}

		/// <summary>Removes a handler; the last one unhooks the target event through detachTargetEvent.</summary>
		protected void RemoveEventHandler(object key, Delegate value, System.Windows.Forms.MethodInvoker detachTargetEvent)
		{
			lock (mSyncRoot)
			{
				bool had = Events[key] != null;
				Events.RemoveHandler(key, value);
				if (had && Events[key] == null && Target != null)
					detachTargetEvent?.Invoke();
			}
		}

		protected bool IsEventHandlerRegistered(object key)
		{
			return Events[key] != null;
		}

		/// <summary>Calls the handlers of the event on this thread.</summary>
		public virtual void FireEvent(object key, EventArgs args)
		{
			Delegate handlers = Events[key];
			handlers?.DynamicInvoke(this, args);
		}

		/// <summary>Calls the handlers of the event on a worker thread.</summary>
		protected virtual Task FireEventAsynchronously(object key, EventArgs args)
		{
			return FireEventAsynchronously(key, args, (Action<Task>)null);
		}

		/// <summary>Calls the handlers of the event on a worker thread, then the callback.</summary>
		protected virtual Task FireEventAsynchronously(object key, EventArgs args, Action<Task> callback)
		{
			Delegate handlers = Events[key];
			Task task = handlers == null
				? Task.FromResult(0)
				: Task.Run(() => handlers.DynamicInvoke(this, args));
			if (callback != null)
				task = task.ContinueWith(callback);
			return task;
		}

		#endregion

		#region Dynamic members

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public virtual DynamicMemberCollection DynamicMembers
		{
			get
			{
				if (mDynamicMembers == null)
					mDynamicMembers = new DynamicMemberCollection(this);
				return mDynamicMembers;
			}
		}

		/// <summary>
		/// Type name of an extender whose [ExtendMember] members are added to this control as dynamic
		/// members.
		/// </summary>
		[DefaultValue(null)]
		[Category("Behavior")]
		public virtual string Extender
		{
			get { return mExtender; }
			set
			{
				mExtender = value;
				if (string.IsNullOrEmpty(value))
				{
					mExtenderHelper = null;
					return;
				}
				mExtenderHelper = new ControlExtenderHelper(this);
				if (Site != null)
					mExtenderHelper.CreateExtender(value);
			}
		}

		public virtual void GetInitialServicingEvent(string name, out object instance, out System.Reflection.EventInfo eventInfo, string sourceString)
		{
			VerifyExtenderHelper().GetInitialServicingEvent(name, out instance, out eventInfo, sourceString);
		}

		public virtual object InvokeMethod(string methodName, object[] parameters, string sourceString)
		{
			return VerifyExtenderHelper().InvokeMethod(methodName, parameters, sourceString);
		}

		public virtual object GetPropertyValue(string propertyName, string sourceString)
		{
			return VerifyExtenderHelper().GetPropertyValue(propertyName, sourceString);
		}

		public virtual void SetPropertyValue(string propertyName, object newValue, string sourceString)
		{
			VerifyExtenderHelper().SetPropertyValue(propertyName, newValue, sourceString);
		}

		/// <summary>The helper that services the extender's members, or null when no extender is set.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ControlExtenderHelper ExtenderHelper
		{
			get { return mExtenderHelper; }
		}

		private ControlExtenderHelper VerifyExtenderHelper()
		{
			if (mExtenderHelper == null)
				throw new Torrovio.Exceptions.BaseApplicationException(string.Format("The control {0} has no extender for dynamic members.", Name));
			return mExtenderHelper;
		}

		#endregion

		#region Match states

		private string mMatchStates;

		/// <summary>
		/// The match states recorded for this control and its children: the JSON of a
		/// <see cref="MatchStateDictionary"/>, or null when none is recorded.
		/// </summary>
		[DefaultValue(null)]
		[Category("Behavior")]
		[Description("The match states recorded for the control and its children.")]
		[Editor("Torrovio.Applications.Design.Editors.MatchStatesEditor, Torrovio.Applications.Design", typeof(System.Drawing.Design.UITypeEditor))]
		public virtual string MatchStates
		{
			get { return mMatchStates; }
			set { mMatchStates = value; }
		}

		public MatchStateDictionary GetMatchStates()
		{
			return string.IsNullOrWhiteSpace(mMatchStates)
				? new MatchStateDictionary()
				: JsonConvert.DeserializeObject<MatchStateDictionary>(mMatchStates) ?? new MatchStateDictionary();
		}

		public void AddMatchState(RootMatchState state)
		{
			MatchStateDictionary matchStates = GetMatchStates();
			matchStates.AddMatchState(state);
			MatchStates = JsonConvert.SerializeObject(matchStates);
		}

		public void RemoveMatchState(string compId)
		{
			if (string.IsNullOrWhiteSpace(mMatchStates))
				return;
			MatchStateDictionary matchStates = GetMatchStates();
			matchStates.RemoveMatchState(compId);
			MatchStates = JsonConvert.SerializeObject(matchStates);
		}

		/// <summary>
		/// Copies the screen area of the control's target; optionally outlines it. Null when the
		/// target is not one that can take a screenshot.
		/// </summary>
		public virtual Image GetScreenShot(bool drawRectangle)
		{
			IBasicControlTarget target = Target as IBasicControlTarget;
			return target != null ? target.GetScreenShot(drawRectangle) : null;
		}

		#endregion
	}
}
