using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// Reads a native menu (HMENU) of a window into menu item targets, popup menus included.
	/// </summary>
	public abstract class BaseMenu
	{
		private const int MF_BYPOSITION = 0x0400;
		private const int MIIM_ID = 0x0002;
		private const int MIIM_SUBMENU = 0x0004;
		private const int MIIM_STRING = 0x0040;
		private const int MIIM_FTYPE = 0x0100;
		private const int MFT_SEPARATOR = 0x0800;
		private const int MNS_NOTIFYBYPOS = 0x08000000;
		private const int MIM_STYLE = 0x0010;

		private readonly IWindow mWindow;
		private readonly bool mInitPopupMenus;
		private IntPtr mHMenu;
		private MenuItem[] mItems = new MenuItem[0];
		private readonly List<MenuItem> mAllItems = new List<MenuItem>();

		protected BaseMenu(IWindow window) : this(window, true)
		{
		}

		protected BaseMenu(IWindow window, bool initPopupMenus)
		{
			mWindow = window;
			mInitPopupMenus = initPopupMenus;
		}

		/// <summary>The window that owns the menu.</summary>
		public IWindow Window
		{
			get { return mWindow; }
		}

		/// <summary>The HMENU that was read.</summary>
		public IntPtr HMenu
		{
			get { return mHMenu; }
		}

		/// <summary>The items of the top level of the menu.</summary>
		public virtual MenuItem[] Items
		{
			get { return mItems; }
		}

		/// <summary>All items of the menu, those of the popup menus included.</summary>
		public virtual MenuItem[] AllItems
		{
			get { return mAllItems.ToArray(); }
		}

		/// <summary>The target type of the items of this menu.</summary>
		public virtual Type GetMenuItemType()
		{
			return typeof(MenuItem);
		}

		/// <summary>
		/// Binds a newly created item to its place in the menu.
		/// </summary>
		public virtual void InitializeMenuItem(MenuItem item, IntPtr hMenu, IntPtr hSubMenu, bool notifyByPos, int id,
			int index, string text, MenuItem parent, MenuItem[] subitems)
		{
			item.Initialize(mWindow, hMenu, hSubMenu, notifyByPos, id, index, text, parent, subitems);
		}

		/// <summary>
		/// Reads the menu; popup menus too when <paramref name="initPopupMenus"/> and the menu was made to read them.
		/// </summary>
		protected void Initialize(IntPtr hMenu, bool initPopupMenus)
		{
			mHMenu = hMenu;
			mAllItems.Clear();
			mItems = hMenu == IntPtr.Zero ? new MenuItem[0] : ReadItems(hMenu, null, initPopupMenus && mInitPopupMenus);
		}

		/// <summary>
		/// Disposes of the item targets read, so that the menu can be read again.
		/// </summary>
		protected void Uninitialize(bool disposeItems)
		{
			if (disposeItems)
			{
				foreach (MenuItem item in mAllItems)
					item.Dispose();
			}
			mAllItems.Clear();
			mItems = new MenuItem[0];
		}

		private MenuItem[] ReadItems(IntPtr hMenu, MenuItem parent, bool readPopups)
		{
			MENUINFO menuInfo = new MENUINFO { cbSize = Marshal.SizeOf(typeof(MENUINFO)), fMask = MIM_STYLE };
			bool notifyByPos = GetMenuInfo(hMenu, ref menuInfo) && (menuInfo.dwStyle & MNS_NOTIFYBYPOS) != 0;

			int count = GetMenuItemCount(hMenu);
			List<MenuItem> items = new List<MenuItem>();
			for (int index = 0; index < count; index++)
			{
				MENUITEMINFO info = new MENUITEMINFO
				{
					cbSize = Marshal.SizeOf(typeof(MENUITEMINFO)),
					fMask = MIIM_ID | MIIM_SUBMENU | MIIM_FTYPE | MIIM_STRING
				};
				if (!GetMenuItemInfo(hMenu, index, true, ref info) || (info.fType & MFT_SEPARATOR) != 0)
					continue;

				StringBuilder text = new StringBuilder(info.cch + 1);
				info.dwTypeData = text;
				info.cch = text.Capacity;
				GetMenuItemInfo(hMenu, index, true, ref info);

				MenuItem item = (MenuItem)((Target)mWindow).TargetContainer.CreateTarget(GetMenuItemType());
				mAllItems.Add(item);
				MenuItem[] subitems = readPopups && info.hSubMenu != IntPtr.Zero
					? ReadItems(info.hSubMenu, item, readPopups) : new MenuItem[0];

				InitializeMenuItem(item, hMenu, info.hSubMenu, notifyByPos, info.wID, index, text.ToString(), parent, subitems);
				items.Add(item);
			}
			return items.ToArray();
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct MENUINFO
		{
			public int cbSize;
			public int fMask;
			public int dwStyle;
			public int cyMax;
			public IntPtr hbrBack;
			public int dwContextHelpID;
			public IntPtr dwMenuData;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct MENUITEMINFO
		{
			public int cbSize;
			public int fMask;
			public int fType;
			public int fState;
			public int wID;
			public IntPtr hSubMenu;
			public IntPtr hbmpChecked;
			public IntPtr hbmpUnchecked;
			public IntPtr dwItemData;
			public StringBuilder dwTypeData;
			public int cch;
			public IntPtr hbmpItem;
		}

		[DllImport("user32.dll")]
		private static extern int GetMenuItemCount(IntPtr hMenu);

		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern bool GetMenuItemInfo(IntPtr hMenu, int uItem, bool fByPosition, ref MENUITEMINFO lpmii);

		[DllImport("user32.dll")]
		private static extern bool GetMenuInfo(IntPtr hMenu, ref MENUINFO lpcmi);
	}
}
