using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

using RaltaRix.Adapters.Targets;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// The target of an item of a native menu. A click is sent to the owning window as the WM_COMMAND
	/// (or WM_MENUCOMMAND for menus that notify by position) the menu itself would send.
	/// </summary>
	public class MenuItem : Target, IMenuItemTarget
	{
		private const int WM_COMMAND = 0x0111;
		private const int WM_MENUCOMMAND = 0x0126;
		private const int MF_BYPOSITION = 0x0400;
		private const int MF_CHECKED = 0x0008;
		private const int MF_GRAYED = 0x0001;
		private const int MF_DISABLED = 0x0002;
		private const int MF_ENABLED = 0x0000;

		private static readonly object ClickEvent = new object();
		private static readonly object EnabledChangedEvent = new object();
		private static readonly object CheckedChangedEvent = new object();

		private IWindow mWindow;
		private IntPtr mHMenu;
		private IntPtr mHSubMenu;
		private bool mNotifyByPos;
		private int mId;
		private int mIndex;
		private string mText;
		private MenuItem mParent;
		private MenuItem[] mItems = new MenuItem[0];

		public virtual void Initialize(IWindow window, IntPtr hMenu, IntPtr hSubMenu, bool notifyByPos, int id, int index,
			string text, MenuItem parent, MenuItem[] subitems)
		{
			mWindow = window;
			mHMenu = hMenu;
			mHSubMenu = hSubMenu;
			mNotifyByPos = notifyByPos;
			mId = id;
			mIndex = index;
			mText = text ?? string.Empty;
			mParent = parent;
			mItems = subitems ?? new MenuItem[0];
			OnInitialized(EventArgs.Empty);
		}

		[Browsable(false)]
		public IWindow Window
		{
			get { return mWindow; }
		}

		[Browsable(false)]
		public IntPtr HMenu
		{
			get { return mHMenu; }
		}

		[Browsable(false)]
		public IntPtr HSubMenu
		{
			get { return mHSubMenu; }
		}

		public bool NotifyByPos
		{
			get { return mNotifyByPos; }
		}

		public int MenuItemId
		{
			get { return mId; }
		}

		public int Index
		{
			get { return mIndex; }
		}

		/// <summary>The text of the item without its mnemonic ampersand and accelerator.</summary>
		public override string Text
		{
			get
			{
				string text = mText;
				int tab = text.IndexOf('\t');
				if (tab >= 0)
					text = text.Substring(0, tab);

				return text.Replace("&&", "\0").Replace("&", string.Empty).Replace("\0", "&");
			}
			set { }
		}

		/// <summary>The texts of the items from the top of the menu down to this one, joined by '|'.</summary>
		public string Path
		{
			get { return mParent != null ? mParent.Path + "|" + Text : Text; }
		}

		public IMenuItemTarget[] Items
		{
			get { return mItems; }
		}

		public MenuItem Parent
		{
			get { return mParent; }
		}

		IMenuItemTarget IMenuItemTarget.Parent
		{
			get { return mParent; }
		}

		public IControlTarget ParentControl
		{
			get { return mWindow; }
		}

		public override ITarget ParentTarget
		{
			get { return (ITarget)mParent ?? mWindow; }
		}

		public bool Checked
		{
			get { return (GetMenuState(mHMenu, mIndex, MF_BYPOSITION) & MF_CHECKED) != 0; }
		}

		public bool Enabled
		{
			get { return (GetMenuState(mHMenu, mIndex, MF_BYPOSITION) & (MF_GRAYED | MF_DISABLED)) == 0; }
			set
			{
				EnableMenuItem(mHMenu, mIndex, MF_BYPOSITION | (value ? MF_ENABLED : MF_GRAYED));
				FireEvent(EnabledChangedEvent, EventArgs.Empty);
			}
		}

		public override string NativeTypeName
		{
			get { return "MenuItem"; }
		}

		/// <summary>
		/// Sends the window the command of this item.
		/// </summary>
		public virtual void PerformClick()
		{
			if (mNotifyByPos)
				mWindow.PostMessage(WM_MENUCOMMAND, new IntPtr(mIndex), mHMenu);
			else
				mWindow.PostMessage(WM_COMMAND, mId & 0xFFFF, 0);

			FireEvent(ClickEvent, EventArgs.Empty);
		}

		/// <summary>
		/// The control under the parent item's (or the window's) control that matches this item, null if none does.
		/// </summary>
		public IControl FindMatchingControl()
		{
			ITarget parent = (ITarget)mParent ?? mWindow;
			if (parent == null || parent.Control == null)
				return null;

			foreach (IControl child in parent.Control.Controls)
			{
				if (child is MatchControl matchControl && matchControl.IsMatch(this))
					return matchControl;
			}
			return null;
		}

		public override string ToString()
		{
			return Path;
		}

		public event EventHandler Click
		{
			add { AddEventHandler(ClickEvent, value); }
			remove { RemoveEventHandler(ClickEvent, value); }
		}

		public event EventHandler EnabledChanged
		{
			add { AddEventHandler(EnabledChangedEvent, value); }
			remove { RemoveEventHandler(EnabledChangedEvent, value); }
		}

		public event EventHandler CheckedChanged
		{
			add { AddEventHandler(CheckedChangedEvent, value); }
			remove { RemoveEventHandler(CheckedChangedEvent, value); }
		}

		[DllImport("user32.dll")]
		private static extern int GetMenuState(IntPtr hMenu, int uId, int uFlags);

		[DllImport("user32.dll")]
		private static extern int EnableMenuItem(IntPtr hMenu, int uIDEnableItem, int uEnable);
	}
}
