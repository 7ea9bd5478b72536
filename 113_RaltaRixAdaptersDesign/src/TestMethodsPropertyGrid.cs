/*
 * Property grid that changes Tab handling so Tab moves through property rows in display order.
 * ProcessKeyPreview intercepts Tab key-down messages and calls SelectNextGridItem, which climbs to
 * the root item, flattens the visible properties with FindItems, and selects the row after the
 * current one. At the last row, or on a Return Value row, selection stays or wraps and focus moves
 * on to the next control on the parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Message = System.Windows.Forms.Message;


namespace RaltaRix.Adapters.Design
{
	public class TestMethodsPropertyGrid : System.Windows.Forms.PropertyGrid
	{
		private const string RETURN_CATEGORY = "Return Value";

		/// <summary>
		/// Recurses through Parent until a Root item; the item must belong to a tree that has one.
		/// </summary>
		public GridItem GetRootItem(GridItem item)
		{
			if (item.GridItemType != GridItemType.Root)
				return GetRootItem(item.Parent);
			return item;
		}

		private void FindItems(GridItem item, List<GridItem> gridItems)
		{
			switch (item.GridItemType)
			{
				case GridItemType.Category:
				case GridItemType.Root:
					foreach (GridItem git in item.GridItems)
					{
						FindItems(git, gridItems);
					}
					return;
				case GridItemType.Property:
					// Return Value rows are left out of the list, but an expanded one still has
					// its children walked.
					if (item.PropertyDescriptor.Category != RETURN_CATEGORY)
						gridItems.Add(item);
					// Children of collapsed rows are not visible, so they are not listed.
					if (!item.Expanded)
						return;
					foreach (GridItem git in item.GridItems)
					{
						FindItems(git, gridItems);
					}
					return;
				case GridItemType.ArrayValue:
					return;
			}
		}

		private bool mGotFocusFirstTime = false;

		private bool SelectNextGridItem()
		{
			if (this.SelectedGridItem == null || (this.SelectedGridItem.PropertyDescriptor != null && this.SelectedGridItem.PropertyDescriptor.Category == RETURN_CATEGORY))
				return false;

			GridItem item = GetRootItem(this.SelectedGridItem);
			List<GridItem> gridItems = new List<GridItem>();
			FindItems(item, gridItems);

			// A selected item absent from the list, such as a category row, gives -1, so the next
			// step selects gridItems[0].
			int ndx = gridItems.IndexOf(SelectedGridItem);

			if (ndx == gridItems.Count - 1)
			{
				// Wraps to the first property of the first category, assuming both exist.
				SelectedGridItem = GetRootItem(this.SelectedGridItem).GridItems[0].GridItems[0];
				return false;
			}

			var nextItem = gridItems[++ndx];
			nextItem.Select();
			SendKeys.Send("{Tab}");
			return true;
		}

		protected override bool ProcessKeyPreview(ref Message m)
		{
			// 256 and 9 are the Win32 key-down message and Tab key code.
			if (m.Msg == 256 && (int)m.WParam == 9)
			{
				if (mGotFocusFirstTime)
				{
					mGotFocusFirstTime = false;
					return true;
				}
				if (!SelectNextGridItem())
				{
					// Moves forward to the next tab stop, including nested controls and wrapping
					// around.
					Parent.SelectNextControl(this, true, true, true, true);
				}

				// The Tab is consumed either way, so the grid's default Tab handling never runs.
				return true;
			}
			else
			{
				return base.ProcessKeyPreview(ref m);
			}
		}
	}
}
