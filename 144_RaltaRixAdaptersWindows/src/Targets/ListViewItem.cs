using System;
using System.Drawing;

using RaltaRix.Adapters.Targets;
using RaltaRix.Interop.External.Windows;
using Torrovio.Interop;
using Torrovio.Memory;

namespace RaltaRix.Adapters.Windows.Targets
{
	/// <summary>
	/// An item of a list view as it was when the list view last read its items. Clicks go to the item's place in the
	/// list view; the broker in the process answers the item's rectangle and sets its state.
	/// </summary>
	public class ListViewItem : IListViewTargetItem
	{
		private const int LVM_GETITEMSTATE = 0x102C;
		private const int LVM_ENSUREVISIBLE = 0x1013;
		private const int LVIS_SELECTED = 0x0002;
		private const int LVIR_BOUNDS = 0;

		private readonly ListView mView;
		private readonly int mIndex;
		private readonly string mText;
		private readonly string[] mSubItems;
		private readonly Guid mUpdate;

		public ListViewItem(ListView view, int index, string text, string[] subItems, Guid update)
		{
			mView = view;
			mIndex = index;
			mText = text ?? string.Empty;
			mSubItems = subItems ?? new string[0];
			mUpdate = update;
		}

		public int Index
		{
			get { return Current().mIndex; }
		}

		public string Text
		{
			get { return Current().mText; }
		}

		public string[] SubItems
		{
			get { return Current().mSubItems; }
		}

		/// <summary>The texts of the item and its sub items, separated by tabs.</summary>
		public string FullText
		{
			get { return mSubItems.Length > 0 ? string.Join("\t", mSubItems) : Text; }
		}

		public IListViewTarget ListView
		{
			get { return mView; }
		}

		public bool IsSelected
		{
			get { return (mView.SendMessage(LVM_GETITEMSTATE, Index, LVIS_SELECTED) & LVIS_SELECTED) != 0; }
		}

		public bool Selected
		{
			get { return IsSelected; }
		}

		/// <summary>The item's state bits that <paramref name="mask"/> names (LVIS_* flags, state image index in bits 12-15).</summary>
		public int GetState(int mask)
		{
			return mView.SendMessage(LVM_GETITEMSTATE, Index, mask) & mask;
		}

		public void Select()
		{
			SetSelected(true);
		}

		public void Deselect()
		{
			SetSelected(false);
		}

		public void EnsureVisible()
		{
			mView.SendMessage(LVM_ENSUREVISIBLE, Index, 0);
		}

		public void PerformClick()
		{
			Point center = Center(GetRectangle(-1));
			mView.PerformClick(center.X, center.Y);
		}

		public void PerformDoubleClick()
		{
			Point center = Center(GetRectangle(-1));
			mView.PerformDoubleClick(center.X, center.Y);
		}

		public void PerformRightClick()
		{
			Point center = Center(GetRectangle(-1));
			mView.PerformRightClick(center.X, center.Y);
		}

		public void ShowContextMenu()
		{
			Point center = Center(GetRectangle(-1));
			mView.ShowContextMenu(center.X, center.Y);
		}

		public void PerformSubItemClick(int index)
		{
			Point center = Center(GetRectangle(index));
			mView.PerformClick(center.X, center.Y);
		}

		public void PerformSubItemDoubleClick(int index)
		{
			Point center = Center(GetRectangle(index));
			mView.PerformDoubleClick(center.X, center.Y);
		}

		public override string ToString()
		{
			return mText;
		}

		/// <summary>
		/// The item (subItem &lt; 0) or sub item rectangle, in the list view's client co-ordinates.
		/// </summary>
		private Rectangle GetRectangle(int subItem)
		{
			EnsureVisible();
			RECT rect = new RECT { Left = LVIR_BOUNDS, Top = Math.Max(subItem, 0) };
			using (SharedMemory memory = new SharedMemory(rect, mView.Process.Pid))
			{
				memory.FreeAllOnDispose = true;
				int message = subItem < 0 ? BrokersInterop.WM_OS_GETLVITEMRECT : BrokersInterop.WM_OS_GETLVSUBITEMRECT;
				mView.SendMessage(message, Index, memory.Handle);
				rect = (RECT)memory.ReadStructure(typeof(RECT));
			}
			return Rectangle.FromLTRB(rect.Left, rect.Top, rect.Right, rect.Bottom);
		}

		private void SetSelected(bool selected)
		{
			mView.SendMessage(BrokersInterop.WM_OS_LVSETITEMSTATE, Index, selected ? LVIS_SELECTED : 0);
		}

		private static Point Center(Rectangle rect)
		{
			return new Point(rect.Left + rect.Width / 2, rect.Top + rect.Height / 2);
		}

		/// <summary>
		/// This item, if the list view has not read its items again since; else the item is stale.
		/// </summary>
		private ListViewItem Current()
		{
			if (mView.LastUpdate != mUpdate)
				throw new InvalidOperationException("The list view has been modified since the list view items was retrieved.");

			return this;
		}
	}
}
