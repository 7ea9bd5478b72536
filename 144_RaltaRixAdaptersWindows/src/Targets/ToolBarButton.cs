/*
 * A target that reads and drives one button of a native toolbar window, possibly in another
 * process, on behalf of a remoting session. Initialize must run first: it stores the owning
 * ToolBar, the button's command id and the toolbar's window handle, and nearly every member after
 * it reads those fields. Simple state queries and changes send a toolbar message through the
 * ToolBar with the command id as wParam. Values that need a buffer (rectangle, style, text)
 * allocate SharedMemory in the toolbar's process, send a message whose lParam is that memory, and
 * then read the structure or string back. Click, Clicking and EnabledChanged handlers live in the
 * base class's keyed handler store.
 */
using System;
using System.ComponentModel;
using System.Drawing;

using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Targets;
using RaltaRix.DotNetControls;
using RaltaRix.Interop.External.Windows;

using Torrovio.Memory;

using ComponentInteropMessages = Torrovio.Interop.BrokersInterop;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// A remotable target that represents a ToolBar 
	/// button in a target application.
	/// </summary>
	[TargetDescriptionAttribute(0, "Button Id", "ButtonId")]
	[TargetDescriptionAttribute(1, "Index")]
	[TargetDescriptionAttribute(2, "Text")]
	[System.Drawing.ToolboxBitmapAttribute(typeof(System.Windows.Forms.ToolStripButton))]
	[System.ComponentModel.Designer("RaltaRix.Adapters.Windows.Design.ToolBarButtonDesigner,RaltaRix.Adapters.Windows.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	public class ToolBarButton : Target, IToolBarButtonTarget
	{
		/// <summary>
		/// Identity objects used only as keys into the base class's event handler store, one per
		/// event, shared by every instance.
		/// </summary>
		protected static readonly object ClickEvent = new object();
		protected static readonly object ClickingEvent = new object();
		protected static readonly object EnabledChangedEvent = new object();

		/// <summary>
		/// Null until Initialize runs, so any member that dereferences it throws before then.
		/// </summary>
		private ToolBar mToolBar;
		private int mId;
		/// <summary>
		/// A copy of the toolbar handle taken at Initialize; the process and root lookups use this
		/// copy, while the message members read mToolBar.Handle each time.
		/// </summary>
		private IntPtr mToolBarHwnd;

		#region Properties

		#region Enabled Property
		/// <summary>
		/// Gets or sets a value indicating that the button is
		/// enabled or disabled.
		/// </summary>
		/// <value>True if the button is enabled; otherwise, false.</value>
		public virtual bool Enabled
		{
			get
			{
				Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, this, string.Format("ToolBarButton.get_Enabled - SendMessage - {0}, msg: TB_ISBUTTONENABLED, wParam: {1}, lParam: 0", WindowHelper.HwndToString(mToolBar.Handle), mId));
				// A nonzero reply means enabled.
				int r = mToolBar.SendMessage(WM.TB_ISBUTTONENABLED, mId, 0);
				return r != 0;
			}
			set
			{
				Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, this, string.Format("ToolBarButton.set_Enabled - SendMessage - {0}, msg: TB_ENABLEBUTTON, wParam: {1}, lParam: {2}", WindowHelper.HwndToString(mToolBar.Handle), mId, value?1:0));
				// wParam is the command id, not the position; lParam 1 enables and 0 disables.
				mToolBar.SendMessage(WM.TB_ENABLEBUTTON, mId, value?1:0);
			}
		}
		#endregion

		#region ButtonId Property
		/// <summary>
		/// Gets the IDofthe ToolBar button.
		/// </summary>
		public int ButtonId
		{
			get
			{
				return mId;
			}
		}
		#endregion

		#region Index Property
		public int Index
		{
			get
			{
				// The position comes from the toolbar's Buttons collection, so this instance must
				// be the one stored there; before Initialize the result is -1.
				if(mToolBar != null)
					return mToolBar.Buttons.IndexOf(this);

				return -1;
			}
		}
		#endregion

		#region ObjectId Property
		/// <summary>
		/// Gets a unique value that can be used to represent this object
		/// in a remoting session.
		/// </summary>
		/// <remarks>
		/// Will be a concatenation of the toolbar window handle and the
		/// <see cref="ButtonId"/>.
		/// </remarks>
		public override string ObjectId
		{
			get
			{
				// For example, handle 0x1A2B with button id 7 gives "TOOLBARBUTTON:00001A2B:7";
				// the X8 format pads the handle to eight hex digits.
				return string.Format("TOOLBARBUTTON:{0:X8}:{1}", mToolBar.Handle.ToInt32(), this.ButtonId);
			}
		}
		#endregion

		#region ProcessObjectId Property
		/// <summary>
		/// Retrieves the unique value representing the process in
		/// a remoting session, for the process that contains
		/// this component.
		/// </summary>
		/// <returns>The unique value representing the process in a remoting session.</returns>
		public override string ProcessObjectId
		{
			get
			{
				int pid = 0;
				// If the call fails, pid stays 0 and is still passed to PidToString.
				User.GetWindowThreadProcessId(mToolBarHwnd, ref pid);
				return WindowHelper.PidToString(pid);
			}
		}
		#endregion

		#region RootProcessObjectId Property
		/// <summary>
		/// Retrieves the unique value representing the process in
		/// a remoting session, for the process that contains
		/// the root of the component hierarchy.
		/// </summary>
		/// <returns>The unique value representing the process in a remoting session.</returns>
		public override string RootProcessObjectId
		{
			get
			{
				// Walks up to the top parent form, whose process can differ from the one
				// ProcessObjectId reports when the toolbar and that form belong to different
				// processes.
				IntPtr hwndTopParent = WindowHelper.GetTopParentForm(mToolBarHwnd);
				int pid = 0;
				User.GetWindowThreadProcessId(hwndTopParent, ref pid);
				return WindowHelper.PidToString(pid);
			}
		}
		#endregion

		#region RootWindowObjectId
		/// <summary>
		/// Get the ObjectId of the Top Level Window of this ToolBarButton
		/// </summary>
		public override string RootWindowObjectId
		{
			get
			{
				IntPtr hwndTopParent = WindowHelper.GetTopParentForm(mToolBarHwnd);
				return WindowHelper.HwndToString(hwndTopParent);
			}		
		}
		#endregion

		#region Pushed Property
		/// <summary>
		/// Gets or sets a value indicating that the Pushed
		/// property of a button is toggled.
		/// </summary>
		/// <remarks>
		/// This property is only used when the toolbar button has
		/// the Toggle or Check style.
		/// </remarks>
		public bool Pushed
		{
			get
			{
				Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, this, string.Format("ToolBarButton.get_Pushed - SendMessage - {0}, msg: TB_ISBUTTONPRESSED, wParam: {1}, lParam: 0", WindowHelper.HwndToString(mToolBar.Handle), mId));
				// A nonzero reply means the button is pressed.
				int r = mToolBar.SendMessage(WM.TB_ISBUTTONPRESSED, mId, 0);
				return r != 0;
			}
			set
			{
				Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, this, string.Format("ToolBarButton.set_Pushed - SendMessage - {0}, msg: TB_PRESSBUTTON, wParam: {1}, lParam: {2}", WindowHelper.HwndToString(mToolBar.Handle), mId, value?1:0));
				// lParam 1 presses the button and 0 releases it.
				mToolBar.SendMessage(WM.TB_PRESSBUTTON, mId, value?1:0);
			}
		}
		#endregion		

		#region Rectangle Property
		/// <summary>
		/// Gets the bounding rectangle for the button.
		/// </summary>
		/// <value>A new <see cref="Rectangle"/>.</value>
		public Rectangle Rectangle
		{
			get
			{
				Rectangle rect;
				RECT rwin = new RECT();
				// The RECT buffer is created in the toolbar's process because the pointer sent as
				// lParam must be valid there; FreeAllOnDispose makes the using block release that
				// remote memory.
				using(SharedMemory sm = new SharedMemory(rwin, this.mToolBar.Process.Pid))
				{
					sm.FreeAllOnDispose = true;

					// The toolbar fills the remote RECT for this command id before the send
					// returns, so the read that follows sees the result.
					this.mToolBar.SendMessage(ComponentInteropMessages.WM_OS_GETTOOLBARBUTTONRECT, mId, sm.Handle);
					rwin = (RECT)sm.ReadStructure(typeof(RECT));
					// FromLTRB turns edges into position and size; for example, edges 10,5,40,27
					// give a 30 by 22 rectangle at (10,5).
					rect = System.Drawing.Rectangle.FromLTRB(rwin.Left, rwin.Top, rwin.Right, rwin.Bottom);
				}

				return rect;
			}
		}
		#endregion		

		#region Style Property
		public ToolBarButtonStyle Style
		{
			get
			{
				TBBUTTON tbButton = new TBBUTTON();
				using( SharedMemory sm = new SharedMemory(tbButton, this.mToolBar.Process.Pid) )
				{
					// Unlike the other members, this passes the button's position (Index) as
					// wParam rather than its command id.
					this.mToolBar.SendMessage(ComponentInteropMessages.WM_OS_GETTOOLBARBUTTON, (IntPtr)this.Index, sm.Handle);
					tbButton = (TBBUTTON)sm.ReadStructure(typeof(TBBUTTON));
					// fsStyle stores the style
					if ( (tbButton.fsStyle & (int)TBSTYLE.CHECK) == (int)TBSTYLE.CHECK )
					{
						return ToolBarButtonStyle.ToggleButton;
					}
					else if ( (tbButton.fsStyle & (int)TBSTYLE.DROPDOWN) == (int)TBSTYLE.DROPDOWN )
					{
						return ToolBarButtonStyle.DropDownButton;
					}
					else if ( (tbButton.fsStyle & (int)TBSTYLE.SEP) == (int)TBSTYLE.SEP )
					{
						return ToolBarButtonStyle.Separator;
					}
				}

				return ToolBarButtonStyle.PushButton;
			}
		}
		#endregion

		#region Text
		/// <summary>
		/// Gets the text for the button.
		/// </summary>
		[ReadOnly(true)]
		public override string Text
		{
			get
			{
				string result = null;
				// The window's creation character set picks both the message variant and the
				// buffer width.
				bool bIsUnicode = this.mToolBar.CreationCharacterSet == WindowCharacterSet.Unicode;

				int msg = (bIsUnicode)?(int)WM.TB_GETBUTTONTEXTW:(int)WM.TB_GETBUTTONTEXTA;
				string msgName = (bIsUnicode)?"TB_GETBUTTONTEXTW":"TB_GETBUTTONTEXTA";
				Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, this, string.Format("ToolBarButton.get_Text - SendMessage - {0}, msg: {1}, wParam: {2}, lParam: 0", WindowHelper.HwndToString(mToolBar.Handle), msgName, mId));
				// With lParam 0, the first send only asks for the text length in characters and
				// copies nothing.
				int length = this.mToolBar.SendMessage(msg, mId, 0);

				// One extra character for the terminator, doubled for Unicode; for example, length
				// 5 gives 6 bytes ANSI or 12 bytes Unicode.
				int nSize = length + 1;
				if(bIsUnicode)
					nSize *= 2;

				// A length of 0 or -1 skips the copy, so the result is null rather than an empty
				// string.
				if(length > 0)
				{
					using(SharedMemory sm = new SharedMemory(nSize, this.mToolBar.Process.Pid))
					{
						// The second send copies the text into the remote buffer and returns the
						// number of characters copied, which is then used as the read length.
						length = this.mToolBar.SendMessage(ComponentInteropMessages.WM_OS_GETTOOLBARBUTTONTEXT, mId, sm.Handle);

						if(length == -1)
							throw new Torrovio.Exceptions.BaseApplicationException("TB_GETBUTTONTEXT message failed.");

						if(bIsUnicode)
						{
							result = sm.ReadStringUnicode(length);
						}
						else
						{
							result = sm.ReadStringAnsi(length);
						}
					}
				}
				
				return result;
			}
		}
		#endregion

		#region ToolBar
		/// <summary>
		/// Gets the <see cref="ToolBar"/> that hosts this button.
		/// </summary>
		public IToolBarTarget ToolBar
		{
			// The same field as Parent, exposed through the interface type.
			get
			{
				return mToolBar;
			}
		}
		#endregion

		#region Parent Property
		/// <summary>
		/// Gets the underlying <see cref="ToolBar"/> to which this 
		/// <see cref="ToolBarButton"/> belongs.
		/// </summary>
		public ToolBar Parent
		{
			get
			{
				return mToolBar;
			}
		}
		#endregion

		#region ParentTarget Property
		/// <summary>
		/// Gets the <see cref="ParentTarget"/> of this WindowsTarget.
		/// </summary>
		public override ITarget ParentTarget
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Returns the hosting ToolBar, so the target hierarchy runs button, toolbar, and
				// so on upward.
				return Parent;
			}
		}
		#endregion

		#region Visible Property
		/// <summary>
		/// Gets or sets a value indicating that the button is visible or hidden.
		/// </summary>
		/// <remarks>Returns true if the button is visible; otherwise, false.</remarks>
		public virtual bool Visible
		{
			get
			{
				Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, this, string.Format("ToolBarButton.get_Visible - SendMessage - {0}, msg: TB_ISBUTTONHIDDEN, wParam: {1}, lParam: 0", WindowHelper.HwndToString(mToolBar.Handle), mId));
				int r = mToolBar.SendMessage(WM.TB_ISBUTTONHIDDEN, mId, 0);
				// The meaning is inverted: a nonzero reply means hidden, so only 0 counts as
				// visible.
				return r == 0;
			}
			set
			{
				Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, this, string.Format("ToolBarButton.set_Visible - SendMessage - {0}, msg: TB_HIDEBUTTON, wParam: {1}, lParam: {2}", WindowHelper.HwndToString(mToolBar.Handle), mId, !value?1:0));
				// The value is negated, because the message hides on 1; setting Visible to true
				// sends 0.
				mToolBar.SendMessage(WM.TB_HIDEBUTTON, mId, !value?1:0);
			}
		}
		#endregion
		#endregion

		#region Internal Initialize
		/// <summary>
		/// Initializes the button for use.
		/// </summary>
		/// <param name="toolbar">The <see cref="ToolBar"/> that contains the button.</param>
		/// <param name="id">The identifier of the button in the toolbar.</param>
		public virtual void Initialize(ToolBar toolbar, int id)
		{
			// All three fields are set before Initialized is raised, so handlers of that event can
			// already use the message-based members.
			mToolBar = toolbar;
			mId = id;
			mToolBarHwnd = toolbar.Handle;

			OnInitialized(System.EventArgs.Empty);
		}
		#endregion

		/// <summary>
		/// Gets a value that identifies the target uniquely, within its current target
		/// scope, which coincides with the descriptive properties you specify by implementing
		/// the <see cref="DescriptionCollection"/>.
		/// </summary>
		public override string Id
		{
			get
			{
				// The decimal command id, for example "7", which matches the ButtonId description
				// attribute.
				return this.ButtonId.ToString();
			}
		}

		public override string NativeTypeName
		{
			get
			{
				// Derived from Style, so each read makes a cross-process round trip and yields a
				// name such as "ToggleButton".
				return Style.ToString();
			}
		}
	
		#region Click/Clicking/EnabledChanged events
		/// <summary>
		/// Invoked after the ToolbarButton has been clicked.
		/// </summary>
		public event System.EventHandler Click
		{
			add
			{
				// Handlers go into the base store under the shared static key, so a single store
				// serves all three events.
				base.AddEventHandler(ToolBarButton.ClickEvent, value);
			}
			remove
			{
				base.RemoveEventHandler(ToolBarButton.ClickEvent, value);
			}
		}

		/// <summary>
		/// Invoked before the ToolbarButton has been clicked.
		/// </summary>
		public event CancelEventHandler Clicking
		{
			add
			{
				base.AddEventHandler(ToolBarButton.ClickingEvent, value);
			}
			remove
			{
				base.RemoveEventHandler(ToolBarButton.ClickingEvent, value);
			}
		}

		/// <summary>
		/// Invoked after the ToolbarButton <see cref="Enabled"/> property has changed.
		/// </summary>
		public event EventHandler EnabledChanged
		{
			add
			{
				base.AddEventHandler(ToolBarButton.EnabledChangedEvent, value);
			}
			remove
			{
				base.RemoveEventHandler(ToolBarButton.EnabledChangedEvent, value);
			}
		}
		#endregion

		#region OnClick/OnClicking/OnEnabledChanged methods
		/// <summary>
		/// The underlying method that raises the <see cref="Click"/> event.
		/// </summary>
		/// <remarks>If overridden and not called in the subclass then the <see cref="Click"/> 
		/// event will not fire. </remarks>
		/// <param name="args">The <see cref="EventArgs"/> passed to the 
		/// <see cref="Click"/> event subscribers.</param>
		protected internal virtual void OnClick(System.EventArgs args)
		{
			this.FireEvent(ToolBarButton.ClickEvent, args);
		}

		/// <summary>
		/// The underlying method that raises the <see cref="Clicking"/> event.
		/// </summary>
		/// <remarks>If overridden and not called in the subclass then the <see cref="Clicking"/> 
		/// event will not fire. </remarks>
		/// <param name="args">The <see cref="CancelEventArgs"/> passed to the 
		/// <see cref="Clicking"/> event subscribers.</param>
		protected internal virtual void OnClicking(CancelEventArgs args)
		{
			// Handlers may set Cancel on the arguments; this method only fires them and does not
			// read Cancel itself.
			this.FireEvent(ToolBarButton.ClickingEvent, args);
		}

		/// <summary>
		/// The underlying method that raises the <see cref="EnabledChanged"/> event.
		/// </summary>
		/// <remarks>If overridden and not called in the subclass then the <see cref="EnabledChanged"/> 
		/// event will not fire. </remarks>
		/// <param name="args">The <see cref="EventArgs"/> passed to the 
		/// <see cref="EnabledChanged"/> event subscribers.</param>
		protected internal virtual void OnEnabledChanged(System.EventArgs args)
		{
			this.FireEvent(ToolBarButton.EnabledChangedEvent, args);
		}
		#endregion

		/// <summary>
		/// Invokes the click event on an object.
		/// </summary>
		public void PerformClick()
		{
			Diagnostic.TraceVerbose(TraceCategory.WINDOWS_MESSAGE, this, string.Format("ToolBarButton.PerformClick - PostCommandMessage - {0}, command: 0, id: {1}", WindowHelper.HwndToString(mToolBar.ParentHandle), this.mId));
			// The command goes to the toolbar's parent window, not the toolbar, with code 0 and
			// this button's command id, so the parent handles it as it would a click on the
			// button.
			mToolBar.PostCommandMessage(mToolBar.ParentHandle, 0, this.mId);
		}

		protected override void Dispose(bool disposing)
		{
			// On explicit disposal, an attached control is detached under SyncRoot before the base
			// releases the target; the finalizer path only calls the base and touches no other
			// managed object.
			if(disposing)
			{
				lock(SyncRoot)
				{
					if(this.IsAttached)
						this.Control.Detach();

					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}
	}
}
