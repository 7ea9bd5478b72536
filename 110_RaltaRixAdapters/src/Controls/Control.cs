using System;
using System.ComponentModel;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
	/// <summary>
	/// An automation control for any window-like element: it passes its properties, actions and events
	/// through to an IControlTarget. The specific controls (Button, Label, ListControl ...) derive from it.
	/// </summary>
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
	[ToolboxBitmap(typeof(System.Windows.Forms.Control))]
	public class Control : MatchControl
	{
		#region Event keys

		[EventName("Click")]
		public static readonly object ClickEvent = new object();

		[EventName("DoubleClick")]
		public static readonly object DoubleClickEvent = new object();

		[EventName("RightClick")]
		public static readonly object RightClickEvent = new object();

		[EventName("TextChanged")]
		public static readonly object TextChangedEvent = new object();

		[EventName("GotFocus")]
		public static readonly object GotFocusEvent = new object();

		[EventName("LostFocus")]
		public static readonly object LostFocusEvent = new object();

		[EventName("EnabledChanged")]
		public static readonly object EnabledChangedEvent = new object();

		[EventName("VisibleChanged")]
		public static readonly object VisibleChangedEvent = new object();

		#endregion

		/// <summary>
		/// Gets the type of target to which this control is able to attach.
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IControlTarget);
		}

		/// <summary>The target as an IControlTarget, or null.</summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual IControlTarget ControlTarget
		{
			get { return Target as IControlTarget; }
		}

		/// <summary>The target as an IControlTarget; throws when the control is not created.</summary>
		protected virtual IControlTarget VerifyControlTarget()
		{
			IControlTarget target = VerifyTarget() as IControlTarget;
			if (target == null)
				throw new Torrovio.Exceptions.BaseApplicationException(string.Format("The target of {0} is not a control target.", Name));
			return target;
		}

		/// <summary>The window handle of the target.</summary>
		public virtual nint GetHandle()
		{
			return VerifyTarget().GetHandle();
		}

		#region Properties

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Category("Appearance")]
		[Description("Gets or sets the text of the control.")]
		public virtual string Text
		{
			get { return VerifyTarget().Text; }
			set { VerifyTarget().Text = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Description("Gets or sets whether the control is enabled.")]
		public virtual bool Enabled
		{
			get { return VerifyControlTarget().Enabled; }
			set { VerifyControlTarget().Enabled = value; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool Visible
		{
			get { return VerifyControlTarget().Visible; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual bool Focused
		{
			get { return VerifyControlTarget().Focused; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Rectangle Bounds
		{
			get { return VerifyControlTarget().Bounds; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Rectangle ScreenRectangle
		{
			get { return VerifyControlTarget().ScreenRectangle; }
		}

		#endregion

		#region Methods

		public virtual void Focus()
		{
			VerifyControlTarget().Focus();
		}

		public virtual void Activate()
		{
			VerifyControlTarget().Activate();
		}

		public virtual void PerformClick()
		{
			VerifyControlTarget().PerformClick();
		}

		public virtual void PerformDoubleClick()
		{
			VerifyControlTarget().PerformDoubleClick();
		}

		public virtual void PerformRightClick()
		{
			VerifyControlTarget().PerformRightClick();
		}

		public virtual void SendKeys(string keys)
		{
			VerifyControlTarget().SendKeys(keys, true);
		}

		public virtual System.Drawing.Image GetScreenShot()
		{
			return VerifyControlTarget().GetScreenShot();
		}

		/// <summary>
		/// Whether the whole text matches the wildcard pattern, in which '*' stands for any run of
		/// characters and '?' for one character; the case counts.
		/// </summary>
		public static bool CompareWildcardString(string wildcard, string text)
		{
			if (wildcard == null || text == null)
				return wildcard == text;

			string pattern = "^" + System.Text.RegularExpressions.Regex.Escape(wildcard).Replace(@"\*", ".*").Replace(@"\?", ".") + "$";
			return System.Text.RegularExpressions.Regex.IsMatch(text, pattern, System.Text.RegularExpressions.RegexOptions.Singleline);
		}

		/// <summary>Sets the value the recorder took from the control; for a plain control, its text.</summary>
		[MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
		public virtual void SetValue(object value)
		{
			Text = value == null ? null : Convert.ToString(value);
		}

		/// <summary>Gets the value the recorder takes from the control; for a plain control, its text.</summary>
		[MemberVisibility(MemberVisibilityLevel.AlwaysHidden)]
		public virtual object GetValue()
		{
			return Text;
		}

		#endregion

		#region Events

		[Description("Occurs when the control is clicked.")]
		public event EventHandler Click
		{
			add { AddEventHandler(ClickEvent, value, () => ControlTarget.Click += OnClick); }
			remove { RemoveEventHandler(ClickEvent, value, () => ControlTarget.Click -= OnClick); }
		}

		[Description("Occurs when the control is double-clicked.")]
		public event EventHandler DoubleClick
		{
			add { AddEventHandler(DoubleClickEvent, value, () => ControlTarget.DoubleClick += OnDoubleClick); }
			remove { RemoveEventHandler(DoubleClickEvent, value, () => ControlTarget.DoubleClick -= OnDoubleClick); }
		}

		[Description("Occurs when the control is right-clicked.")]
		public event EventHandler RightClick
		{
			add { AddEventHandler(RightClickEvent, value, () => ControlTarget.RightClick += OnRightClick); }
			remove { RemoveEventHandler(RightClickEvent, value, () => ControlTarget.RightClick -= OnRightClick); }
		}

		[Description("Occurs when the text of the control changes.")]
		public virtual event EventHandler TextChanged
		{
			add { AddEventHandler(TextChangedEvent, value, () => ControlTarget.TextChanged += OnTextChanged); }
			remove { RemoveEventHandler(TextChangedEvent, value, () => ControlTarget.TextChanged -= OnTextChanged); }
		}

		[Description("Occurs when the control gets the focus.")]
		public event EventHandler GotFocus
		{
			add { AddEventHandler(GotFocusEvent, value, () => ControlTarget.GotFocus += OnGotFocus); }
			remove { RemoveEventHandler(GotFocusEvent, value, () => ControlTarget.GotFocus -= OnGotFocus); }
		}

		[Description("Occurs when the control loses the focus.")]
		public event EventHandler LostFocus
		{
			add { AddEventHandler(LostFocusEvent, value, () => ControlTarget.LostFocus += OnLostFocus); }
			remove { RemoveEventHandler(LostFocusEvent, value, () => ControlTarget.LostFocus -= OnLostFocus); }
		}

		[Description("Occurs when the control is enabled or disabled.")]
		public event EventHandler EnabledChanged
		{
			add { AddEventHandler(EnabledChangedEvent, value, () => ControlTarget.EnabledChanged += OnEnabledChanged); }
			remove { RemoveEventHandler(EnabledChangedEvent, value, () => ControlTarget.EnabledChanged -= OnEnabledChanged); }
		}

		[Description("Occurs when the control is shown or hidden.")]
		public event EventHandler VisibleChanged
		{
			add { AddEventHandler(VisibleChangedEvent, value, () => ControlTarget.VisibleChanged += OnVisibleChanged); }
			remove { RemoveEventHandler(VisibleChangedEvent, value, () => ControlTarget.VisibleChanged -= OnVisibleChanged); }
		}

		protected virtual void OnClick(object sender, EventArgs args) { FireEventAsynchronously(ClickEvent, args); }
		protected virtual void OnDoubleClick(object sender, EventArgs args) { FireEventAsynchronously(DoubleClickEvent, args); }
		protected virtual void OnRightClick(object sender, EventArgs args) { FireEventAsynchronously(RightClickEvent, args); }
		protected virtual void OnTextChanged(object sender, EventArgs args) { FireEventAsynchronously(TextChangedEvent, args); }
		protected virtual void OnGotFocus(object sender, EventArgs args) { FireEventAsynchronously(GotFocusEvent, args); }
		protected virtual void OnLostFocus(object sender, EventArgs args) { FireEventAsynchronously(LostFocusEvent, args); }
		protected virtual void OnEnabledChanged(object sender, EventArgs args) { FireEventAsynchronously(EnabledChangedEvent, args); }
		protected virtual void OnVisibleChanged(object sender, EventArgs args) { FireEventAsynchronously(VisibleChangedEvent, args); }

		/// <summary>
		/// Hooks the target events that have handlers; UnregisterEvents must mirror it.
		/// </summary>
		protected override void RegisterEvents()
		{
			base.RegisterEvents();
			IControlTarget target = ControlTarget;
			if (target == null)
				return;
			EventHandlerList events = Events;
			if (events[ClickEvent] != null) target.Click += OnClick;
			if (events[DoubleClickEvent] != null) target.DoubleClick += OnDoubleClick;
			if (events[RightClickEvent] != null) target.RightClick += OnRightClick;
			if (events[TextChangedEvent] != null) target.TextChanged += OnTextChanged;
			if (events[GotFocusEvent] != null) target.GotFocus += OnGotFocus;
			if (events[LostFocusEvent] != null) target.LostFocus += OnLostFocus;
			if (events[EnabledChangedEvent] != null) target.EnabledChanged += OnEnabledChanged;
			if (events[VisibleChangedEvent] != null) target.VisibleChanged += OnVisibleChanged;
		}

		protected override void UnregisterEvents()
		{
			base.UnregisterEvents();
			IControlTarget target = ControlTarget;
			if (target == null)
				return;
			EventHandlerList events = Events;
			if (events[ClickEvent] != null) target.Click -= OnClick;
			if (events[DoubleClickEvent] != null) target.DoubleClick -= OnDoubleClick;
			if (events[RightClickEvent] != null) target.RightClick -= OnRightClick;
			if (events[TextChangedEvent] != null) target.TextChanged -= OnTextChanged;
			if (events[GotFocusEvent] != null) target.GotFocus -= OnGotFocus;
			if (events[LostFocusEvent] != null) target.LostFocus -= OnLostFocus;
			if (events[EnabledChangedEvent] != null) target.EnabledChanged -= OnEnabledChanged;
			if (events[VisibleChangedEvent] != null) target.VisibleChanged -= OnVisibleChanged;
		}

		#endregion
	}
}
