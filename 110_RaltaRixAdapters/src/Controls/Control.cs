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

		[EventName("Cut")]
		public static readonly object CutEvent = new object();

		[EventName("Copy")]
		public static readonly object CopyEvent = new object();

		[EventName("Paste")]
		public static readonly object PasteEvent = new object();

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

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int Top
		{
			get { return VerifyControlTarget().Top; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int Left
		{
			get { return VerifyControlTarget().Left; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int Width
		{
			get { return VerifyControlTarget().Width; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual int Height
		{
			get { return VerifyControlTarget().Height; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Size Size
		{
			get { return VerifyControlTarget().Size; }
		}

		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public virtual Point Location
		{
			get { return VerifyControlTarget().Location; }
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

		public virtual void Show()
		{
			VerifyControlTarget().Show();
		}

		public virtual void Hide()
		{
			VerifyControlTarget().Hide();
		}

		/// <summary>Clicks the control and waits until the application has handled the click.</summary>
		public virtual void PerformSynchronousClick() { VerifyControlTarget().PerformSynchronousClick(); }
		public virtual void PerformSynchronousClick(int timeout) { VerifyControlTarget().PerformSynchronousClick(timeout); }
		public virtual void PerformSynchronousClick(int x, int y) { VerifyControlTarget().PerformSynchronousClick(x, y); }
		public virtual void PerformSynchronousClick(int x, int y, int timeout) { VerifyControlTarget().PerformSynchronousClick(x, y, timeout); }

		public virtual void PerformSynchronousDoubleClick() { VerifyControlTarget().PerformSynchronousDoubleClick(); }
		public virtual void PerformSynchronousDoubleClick(int timeout) { VerifyControlTarget().PerformSynchronousDoubleClick(timeout); }
		public virtual void PerformSynchronousDoubleClick(int x, int y) { VerifyControlTarget().PerformSynchronousDoubleClick(x, y); }
		public virtual void PerformSynchronousDoubleClick(int x, int y, int timeout) { VerifyControlTarget().PerformSynchronousDoubleClick(x, y, timeout); }

		public virtual void PerformSynchronousRightClick() { VerifyControlTarget().PerformSynchronousRightClick(); }
		public virtual void PerformSynchronousRightClick(int timeout) { VerifyControlTarget().PerformSynchronousRightClick(timeout); }
		public virtual void PerformSynchronousRightClick(int x, int y) { VerifyControlTarget().PerformSynchronousRightClick(x, y); }
		public virtual void PerformSynchronousRightClick(int x, int y, int timeout) { VerifyControlTarget().PerformSynchronousRightClick(x, y, timeout); }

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

		[Description("Occurs after cut has been performed on the control.")]
		public event EventHandler<CutCopyPasteEventArgs> Cut
		{
			add { AddEventHandler(CutEvent, value, () => ControlTarget.Cut += OnCut); }
			remove { RemoveEventHandler(CutEvent, value, () => ControlTarget.Cut -= OnCut); }
		}

		[Description("Occurs after copy has been performed on the control.")]
		public event EventHandler<CutCopyPasteEventArgs> Copy
		{
			add { AddEventHandler(CopyEvent, value, () => ControlTarget.Copy += OnCopy); }
			remove { RemoveEventHandler(CopyEvent, value, () => ControlTarget.Copy -= OnCopy); }
		}

		[Description("Occurs after paste has been performed on the control.")]
		public event EventHandler<CutCopyPasteEventArgs> Paste
		{
			add { AddEventHandler(PasteEvent, value, () => ControlTarget.Paste += OnPaste); }
			remove { RemoveEventHandler(PasteEvent, value, () => ControlTarget.Paste -= OnPaste); }
		}

		protected virtual void OnClick(object sender, EventArgs args) { FireEventAsynchronously(ClickEvent, args); }
		protected virtual void OnDoubleClick(object sender, EventArgs args) { FireEventAsynchronously(DoubleClickEvent, args); }
		protected virtual void OnRightClick(object sender, EventArgs args) { FireEventAsynchronously(RightClickEvent, args); }
		protected virtual void OnTextChanged(object sender, EventArgs args) { FireEventAsynchronously(TextChangedEvent, args); }
		protected virtual void OnGotFocus(object sender, EventArgs args) { FireEventAsynchronously(GotFocusEvent, args); }
		protected virtual void OnLostFocus(object sender, EventArgs args) { FireEventAsynchronously(LostFocusEvent, args); }
		protected virtual void OnEnabledChanged(object sender, EventArgs args) { FireEventAsynchronously(EnabledChangedEvent, args); }
		protected virtual void OnVisibleChanged(object sender, EventArgs args) { FireEventAsynchronously(VisibleChangedEvent, args); }
		protected virtual void OnCut(object sender, CutCopyPasteEventArgs args) { FireEventAsynchronously(CutEvent, args); }
		protected virtual void OnCopy(object sender, CutCopyPasteEventArgs args) { FireEventAsynchronously(CopyEvent, args); }
		protected virtual void OnPaste(object sender, CutCopyPasteEventArgs args) { FireEventAsynchronously(PasteEvent, args); }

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
			if (events[CutEvent] != null) target.Cut += OnCut;
			if (events[CopyEvent] != null) target.Copy += OnCopy;
			if (events[PasteEvent] != null) target.Paste += OnPaste;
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
			if (events[CutEvent] != null) target.Cut -= OnCut;
			if (events[CopyEvent] != null) target.Copy -= OnCopy;
			if (events[PasteEvent] != null) target.Paste -= OnPaste;
		}

		#endregion
	}
}
