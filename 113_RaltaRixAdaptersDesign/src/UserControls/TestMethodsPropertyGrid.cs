/*
 * Makes the Tab key step through a property grid's property rows in display order and then leave
 * the grid. On a Tab key-down, the grid flattens every row under the root into a list, finds the
 * selected row in it and selects the row after it. Rows in the return value category are left out
 * of the list. When the last row is reached, selection wraps to the first property of the first
 * category. In that case, or when nothing or a return-value row is selected, focus moves on to the
 * parent's next control.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace RaltaRix.Adapters.Design.UserControls
{
    /// <summary>
    /// PropertyGrid control that is used to display/edit method values.
    /// </summary>
    public class TestMethodsPropertyGrid : PropertyGrid
    {
        private const string RETURN_CATEGORY = "Return Value";

        /// <summary>
        /// Set when the control initially gets focus
        /// </summary>
        private bool mGotFocusFirstTime = false;

        /// <summary>
        /// Gets the root GridItem for the parameter
        /// </summary>
        /// <param name="item">Item to find the root for.</param>
        /// <returns></returns>
        public GridItem GetRootItem(GridItem item)
        {
            // Recurses through Parent until it reaches the Root item, so any row in the grid
            // yields the same root.
            if (item.GridItemType != GridItemType.Root)
                return this.GetRootItem(item.Parent);
            else
                return item;
        }

        /// <summary>
        /// Walks the tree depth-first in display order. Category and root items are only traversed.
        /// Return-value rows are not added, but their expanded children still are. Children are
        /// visited only under expanded rows, matching what the user sees.
        /// </summary>
        private void FindItems(GridItem item, List<GridItem> gridItems)
        {
            switch (item.GridItemType)
            {
                case GridItemType.Category:
                case GridItemType.Root:
                    foreach (GridItem i in item.GridItems)
                    {
                        FindItems(i, gridItems);
                    }
                    break;
                case GridItemType.Property:
                    if (item.PropertyDescriptor.Category != RETURN_CATEGORY)
                        gridItems.Add(item);
                    if (item.Expanded)
                    {
                        foreach (GridItem i in item.GridItems)
                        {
                            FindItems(i, gridItems);
                        }
                    }

                    break;
            }

            return;
        }

        private bool SelectNextGridItem()
        {
            // A category row passes this check because it has no PropertyDescriptor. It is not in
            // the list, so IndexOf gives -1 and the next row becomes the first one.
            if (this.SelectedGridItem == null || (this.SelectedGridItem.PropertyDescriptor != null && this.SelectedGridItem.PropertyDescriptor.Category == RETURN_CATEGORY))
                return false;

            GridItem root = this.GetRootItem(this.SelectedGridItem);

            List<GridItem> gridItems = new List<GridItem>();
            this.FindItems(root, gridItems);
            int index = gridItems.IndexOf(this.SelectedGridItem);
            // For example, with 5 rows and the fifth selected, index 4 equals Count - 1. Selection
            // then wraps, and false tells the caller to move focus out of the grid.
            if (index == gridItems.Count - 1)
            {
                this.SelectedGridItem = this.GetRootItem(this.SelectedGridItem).GridItems[0].GridItems[0];
                return false;
            }

            GridItem next = gridItems[++index];
            next.Select();
            System.Windows.Forms.SendKeys.Send("{Tab}");
            return true;
        }

        /// <summary>
        /// Method called when processing key presses to capture the event
        /// so that tabbing outside of the control can be done if you hit
        /// the last item on the property grid
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        protected override bool ProcessKeyPreview(ref Message m)
        {
            // 0x0100 is the Windows WM_KEYDOWN message and 9 is the Tab virtual-key code, so only
            // Tab presses are intercepted. Returning true marks the key as handled.
            if (m.Msg == 0x0100 && (int)m.WParam == 9)
            {
                if (this.mGotFocusFirstTime)
                {
                    this.mGotFocusFirstTime = false;
                    return true;
                }

                // Moves forward to the parent's next tab-stop control, searching nested containers
                // and wrapping around.
                if (!this.SelectNextGridItem())
                    this.Parent.SelectNextControl(this, true, true, true, true);

                return true;
            }

            return base.ProcessKeyPreview(ref m);
        }
    }
}
