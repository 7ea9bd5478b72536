using System;
using System.Collections.Generic;
using System.ComponentModel;

using RaltaRix.Adapters.Targets;
using RaltaRix.Interop.External.Windows;
using NativeMethods = RaltaRix.Adapters.Windows.Win32.NativeMethods;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// The target of a top level window: it can be closed, sized and moved, and has menu items.
	/// </summary>
	public class FormBase : Window, IFormBaseTarget
	{
		private const int SW_MAXIMIZE = 3;
		private const int SW_MINIMIZE = 6;
		private const int SW_RESTORE = 9;

		private static readonly object ClosingEvent = new object();
		private static readonly object DeactivatedEvent = new object();
		private static readonly object GotForegroundEvent = new object();
		private static readonly object LostForegroundEvent = new object();
		protected static readonly object FormLostFocusEvent = new object();
		private static readonly object MenuReloadedEvent = new object();

		private Menu mMenu;

		/// <summary>How long the form had the focus when it last lost it.</summary>
		protected long mDuration;
		/// <summary>Whether the loss of focus since the form last got it was already told (FireFormLostFocus).</summary>
		protected bool mResetDuration;

		/// <summary>
		/// The tick count at which the form last got the focus.
		/// </summary>
		protected long GotFocusTime { get; set; }

		protected override void OnGotFocus(EventArgs args)
		{
			GotFocusTime = Environment.TickCount;
			mResetDuration = false;
			base.OnGotFocus(args);
		}

		/// <summary>
		/// Raises FormLostFocus with how long the form had the focus since it last got it.
		/// </summary>
		protected virtual void FireFormLostFocus()
		{
			mDuration = Environment.TickCount - GotFocusTime;
			FireEvent(FormLostFocusEvent, new FormLostFocusEventArgs(mDuration, Text, Control != null ? Control.Name : null));
		}

		public bool IsMinimized
		{
			get { return WindowHelper.IsMinimized(Handle); }
		}

		public bool IsMaximized
		{
			get { return WindowHelper.IsMaximized(Handle); }
		}

		/// <summary>
		/// The menu bar of the form.
		/// </summary>
		[Browsable(false)]
		public virtual Menu Menu
		{
			get
			{
				if (mMenu == null && User.GetMenu(Handle) != IntPtr.Zero)
					mMenu = new Menu(this);

				return mMenu;
			}
		}

		/// <summary>
		/// Asks the form to close; a handler of Closing may cancel it.
		/// </summary>
		public virtual void Close()
		{
			CancelEventArgs args = new CancelEventArgs();
			FireEvent(ClosingEvent, args);
			if (!args.Cancel)
				PostMessage(WM_CLOSE, 0, 0);
		}

		public virtual void Maximize()
		{
			User.ShowWindow(Handle, SW_MAXIMIZE);
		}

		public virtual void Minimize()
		{
			User.ShowWindow(Handle, SW_MINIMIZE);
		}

		public virtual void Restore()
		{
			User.ShowWindow(Handle, SW_RESTORE);
		}

		public void Move(int new_top, int new_left)
		{
			MoveAndResize(new_top, new_left, Width, Height);
		}

		public void Resize(int new_width, int new_height)
		{
			MoveAndResize(Top, Left, new_width, new_height);
		}

		public virtual void MoveAndResize(int new_top, int new_left, int new_width, int new_height)
		{
			User.MoveWindow(Handle, new_left, new_top, new_width, new_height, true);
			OnSizeChanged(EventArgs.Empty);
		}

		/// <summary>
		/// The items of the menu bar, as last read.
		/// </summary>
		[Browsable(false)]
		public MenuItem[] MenuItems
		{
			get
			{
				Menu menu = Menu;
				return menu != null ? menu.Items : new MenuItem[0];
			}
		}

		/// <summary>
		/// Reads the menu bar again, raises MenuReloaded and returns its items.
		/// </summary>
		public virtual IMenuItemTarget[] RefreshMenuItems()
		{
			Menu menu = Menu;
			if (menu == null)
				return new IMenuItemTarget[0];

			menu.Refresh();
			FireEvent(MenuReloadedEvent, EventArgs.Empty);
			List<IMenuItemTarget> items = new List<IMenuItemTarget>();
			foreach (MenuItem item in menu.Items)
				items.Add(item);

			return items.ToArray();
		}

		public event EventHandler MenuReloaded
		{
			add { AddEventHandler(MenuReloadedEvent, value); }
			remove { RemoveEventHandler(MenuReloadedEvent, value); }
		}

		/// <summary>
		/// The next form of this adapter below this one in the z-order.
		/// </summary>
		public IFormBaseTarget GetFormBelow()
		{
			return FindForm(NativeMethods.GW_HWNDNEXT);
		}

		/// <summary>
		/// The next form of this adapter above this one in the z-order.
		/// </summary>
		public IFormBaseTarget GetFormAbove()
		{
			return FindForm(NativeMethods.GW_HWNDPREV);
		}

		/// <summary>
		/// The form of this adapter that is in the foreground, if it is attached to the prototype's control.
		/// </summary>
		public virtual IFormBaseTarget GetActiveForm(ICloneableControl prototype)
		{
			IWindowsAdapter adapter = Adapter;
			if (adapter == null)
				return null;

			IFormBaseTarget form = adapter.GetWindow(User.GetForegroundWindow()) as IFormBaseTarget;
			if (form == null)
				return null;

			if (prototype != null && (!form.IsAttached || !ReferenceEquals(form.Control, prototype)))
				return null;

			return form;
		}

		private IFormBaseTarget FindForm(int direction)
		{
			IWindowsAdapter adapter = Adapter;
			if (adapter == null)
				return null;

			for (IntPtr hwnd = NativeMethods.GetWindow(Handle, direction); hwnd != IntPtr.Zero; hwnd = NativeMethods.GetWindow(hwnd, direction))
			{
				IFormBaseTarget form = adapter.GetWindow(hwnd) as IFormBaseTarget;
				if (form != null)
					return form;
			}
			return null;
		}

		public override void SetForegroundWindow()
		{
			base.SetForegroundWindow();
			FireEvent(GotForegroundEvent, EventArgs.Empty);
		}

		/// <summary>
		/// Raises Deactivated and LostForeground, and FormLostFocus with how long the form had the focus.
		/// </summary>
		protected virtual void OnDeactivated(long duration)
		{
			FireEvent(DeactivatedEvent, EventArgs.Empty);
			FireEvent(LostForegroundEvent, EventArgs.Empty);
			FireEvent(FormLostFocusEvent, new FormLostFocusEventArgs(duration, Text, Control != null ? Control.Name : null));
		}

		public event CancelEventHandler Closing
		{
			add { AddEventHandler(ClosingEvent, value); }
			remove { RemoveEventHandler(ClosingEvent, value); }
		}

		public event EventHandler Deactivated
		{
			add { AddEventHandler(DeactivatedEvent, value); }
			remove { RemoveEventHandler(DeactivatedEvent, value); }
		}

		public event EventHandler GotForeground
		{
			add { AddEventHandler(GotForegroundEvent, value); }
			remove { RemoveEventHandler(GotForegroundEvent, value); }
		}

		public event EventHandler LostForeground
		{
			add { AddEventHandler(LostForegroundEvent, value); }
			remove { RemoveEventHandler(LostForegroundEvent, value); }
		}

		public event FormLostFocusEventHandler FormLostFocus
		{
			add { AddEventHandler(FormLostFocusEvent, value); }
			remove { RemoveEventHandler(FormLostFocusEvent, value); }
		}
	}
}
