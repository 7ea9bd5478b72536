using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    ///	Control to enhance a list box.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.ListBox)), DesignerCategory("Code"), ToolboxItem(false)]
    public class ListBox : ListControl
    {
        #region Properties

        /// <summary>
        /// Gets the value that determine whether multiple items can be selected.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual bool MultiSelect
        {
            get
            {
                // Requires the bound target to be an IListBoxTarget. VerifyListBoxTarget returns
                // null for any other target, and every member below relies on that.
                var listBoxTarget = VerifyListBoxTarget();
                return listBoxTarget.MultiSelect;
            }
        }

        /// <summary>
        /// Gets the number of items in the target list box.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public virtual int Count
        {
            get
            {
                var listBoxTarget = VerifyListBoxTarget();
                return listBoxTarget.Count;
            }
        }

        /// <summary>
        /// Gets an array of items selected in the target list box.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public virtual string[]? SelectedItems
        {
            get
            {
                var listBoxTarget = VerifyListBoxTarget();
                if (listBoxTarget.MultiSelect)
                {
                    // Selected indices are mapped to item text in the order the target reports
                    // them. For example, indices {0, 2} over items {"a", "b", "c"} give {"a",
                    // "c"}, and an empty selection gives an empty array.
                    int[] indices = listBoxTarget.SelectedIndices;
                    // Item text is read once, using the current UseGDI setting, and then indexed,
                    // so each selected index must lie within this array.
                    string[]? items = listBoxTarget.GetItems(UseGDI);
                    string[]? retval = new string[indices.Length];

                    for (int i = 0; i < retval.Length; i++)
                        retval[i] = items[indices[i]];

                    return retval;
                }
                // A single-select list throws rather than returning a one-element array;
                // SelectedItem is the accessor for that mode.
                throw new InvalidOperationException("Cannot use SelectedItems property when the list-box is not multi-select.");
            }
        }

        /// <summary>
        /// Gets the indices of all selected items in the target list box.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public virtual int[] SelectedIndices
        {
            get
            {
                var listBoxTarget = VerifyListBoxTarget();
                // Multi-select and single-select accessors are exclusive. SelectedIndices and
                // SelectedItems work only in multi-select mode, while SelectedIndex and
                // SelectedItem work only in single-select mode.
                if (listBoxTarget.MultiSelect)
                    return listBoxTarget.SelectedIndices;
                throw new InvalidOperationException("Cannot use SelectedIndices property when the list-box is not multi-select.");
            }
            set
            {
                var listBoxTarget = VerifyListBoxTarget();
                if (listBoxTarget.MultiSelect)
                    listBoxTarget.SelectedIndices = value;
                else
                    throw new InvalidOperationException("Cannot use SelectedIndices property when the list-box is not multi-select.");
            }
        }

        /// <summary>
        /// Gets or sets the currently selected item in the target list box.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public override int SelectedIndex
        {
            get
            {
                var listBoxTarget = VerifyListBoxTarget();
                if (listBoxTarget.MultiSelect)
                    throw new InvalidOperationException("Cannot use SelectedIndex property when the list-box is multi-select.");
                // In single-select mode the value comes from the ListControl base, not straight
                // from the target.
                return base.SelectedIndex;
            }
            set
            {
                var listBoxTarget = VerifyListBoxTarget();
                if (listBoxTarget.MultiSelect)
                    throw new InvalidOperationException("Cannot use SelectedIndex property when the list-box is multi-select.");
                // Writes also go through the base, and only after the mode check.
                base.SelectedIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the currently selected item in the target list box.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public override string? SelectedItem
        {
            get
            {
                var listBoxTarget = VerifyListBoxTarget();
                if (listBoxTarget.MultiSelect)
                    throw new InvalidOperationException("Cannot use SelectedItem property when the list-box is multi-select.");
                return base.SelectedItem;
            }
            set
            {
                var listBoxTarget = VerifyListBoxTarget();
                if (listBoxTarget.MultiSelect)
                    throw new InvalidOperationException("Cannot use SelectedItem property when the list-box is multi-select.");
                base.SelectedItem = value;
            }
        }

        /// <summary>
        /// Gets the target instance as IListBoxTarget.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.InternalsVisible)]
        public virtual IListBoxTarget? ListBoxTarget => ControlTarget as IListBoxTarget;
        #endregion

        #region Methods

        #region ClickItem

        /// <summary>
        /// Clicks an item in the target list box.
        /// </summary>
        /// <param name="index">The zero-based index of the item to click.</param>
        public virtual void ClickItem(int index)
        {
            var listBoxTarget = VerifyListBoxTarget();
            listBoxTarget.PerformClick(index);
        }

        /// <summary>
        /// Clicks an item in the target list box that matches the specified text wildcard. 
        /// </summary>
        /// <param name="wildcard">The text wildcard to match. Format like *someText*.</param>
        /// <returns>True if matching item clicked; false if no matching item found.</returns>
        public virtual bool ClickItem(string wildcard)
        {
            bool retval = false;
            var listBoxTarget = VerifyListBoxTarget();
            int index = FindItem(wildcard);
            // Any index above -1 counts as a match. Otherwise nothing is clicked and false is
            // returned.
            if (index > -1)
            {
                retval = true;
                // Goes through the virtual index overload, so an override of ClickItem(int) also
                // changes the wildcard path.
                ClickItem(index);
            }
            return retval;
        }
        #endregion ClickItem

        #region DoubleClickItem

        /// <summary>
        /// Double clicks the item at the specified index in the target list box.
        /// </summary>
        /// <param name="index">The zero-based index of the item to double click.</param>
        public virtual void DoubleClickItem(int index)
        {
            var listBoxTarget = VerifyListBoxTarget();
            listBoxTarget.PerformDoubleClick(index);
        }

        /// <summary>
        /// Double clicks an item in the target list box that matches the specified text wildcard. 
        /// </summary>
        /// <param name="wildcard">The text wildcard to match. Format like *someText*.</param>
        /// <returns>True if matching item double clicked; false if no matching item found.</returns>
        public virtual bool DoubleClickItem(string wildcard)
        {
            bool retval = false;
            var listBoxTarget = VerifyListBoxTarget();
            int index = FindItem(wildcard);
            if (index > -1)
            {
                retval = true;
                // Double clicks are routed the same way, so an override of DoubleClickItem(int)
                // applies here too.
                DoubleClickItem(index);
            }
            return retval;
        }
        #endregion DoubleClickItem

        #region SelectItem

        /// <summary>
        /// Selects an item in the target list box at the specified index.
        /// </summary>
        /// <remarks>This method handles multi-select lists and single-select lists automatically.</remarks>
        /// <param name="index">The zero-based index of the item to select.</param>
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public virtual void SelectItem(int index)
        {
            var listBoxTarget = VerifyListBoxTarget();
            // Multi-select sets the one item through SetSelected. Single-select writes
            // SelectedIndex on the target directly, unlike SelectItem(string), which goes through
            // the base class.
            if (listBoxTarget.MultiSelect)
                listBoxTarget.SetSelected(index, true);
            else
                listBoxTarget.SelectedIndex = index;
        }

        /// <summary>
        /// Selects an item in the target list box that has item text that matches the specified wildcard text.
        /// </summary>
        /// <param name="wildcard">The wildcard text to match in item text. Format like *someText*.</param>
        /// <returns>
        /// True if the matching item is found and selected; false if a matching item cannot be found.</returns>
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public override bool SelectItem(string wildcard)
        {
            bool retval = false;
            var listBoxTarget = VerifyListBoxTarget();
            // Only multi-select uses FindItem here. Single-select leaves both the lookup and the
            // return value to base.SelectItem.
            if (listBoxTarget.MultiSelect)
            {
                int index = FindItem(wildcard);
                if (index > -1)
                {
                    listBoxTarget.SetSelected(index, true);
                    retval = true;
                }
            }
            else
                retval = base.SelectItem(wildcard);
            return retval;
        }
        #endregion SelectItem

        #region DeselectItem

        /// <summary>
        /// Deselects an item at the specified index in the target list box.
        /// </summary>
        /// <param name="index">The zero-based index of the item to deselect.</param>
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public virtual void DeselectItem(int index)
        {
            var listBoxTarget = VerifyListBoxTarget();
            // Deselection exists only in multi-select mode; a single-select list throws instead of
            // clearing its selection.
            if (listBoxTarget.MultiSelect)
                listBoxTarget.SetSelected(index, false);
            else
                throw new InvalidOperationException("Cannot use DeselectItem method when the list-box is not multi-select.");
        }

        /// <summary>
        /// Deselects an item in the target list box that has item text that matches the specified wildcard text.
        /// </summary>
        /// <param name="wildcard">The wildcard text to match in item text. Format like *someText*.</param>
        /// <returns>True if the matching item is found and deselected; false if a matching item cannot be found.</returns>
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public virtual bool DeselectItem(string wildcard)
        {
            bool retval = false;
            var listBoxTarget = VerifyListBoxTarget();
            // The mode check comes first, so a single-select list throws even for a wildcard that
            // would not match.
            if (listBoxTarget.MultiSelect)
            {
                int index = FindItem(wildcard);
                // With no match the selection is left unchanged and false is returned.
                if (index > -1)
                {
                    listBoxTarget.SetSelected(index, false);
                    retval = true;
                }
            }
            else
                throw new InvalidOperationException("Cannot use DeselectItem method when the list-box is not multi-select.");
            return retval;
        }
        #endregion DeselectItem

        #region IsSelected

        /// <summary>
        /// Determines if the item at the specified index is selected.
        /// </summary>
        /// <remarks>This method handles multi select lists and single-select lists automatically.</remarks>
        /// <param name="index">The zero-based index of the item to check.</param>
        /// <returns>True if the item is selected; false if the item is not selected.</returns>
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public virtual bool IsSelected(int index)
        {
            bool retval = false;
            var listBoxTarget = VerifyListBoxTarget();
            if (listBoxTarget.MultiSelect)
            {
                var indices = listBoxTarget.SelectedIndices;
                // A linear scan over the selected indices; duplicates in the array do not change
                // the result.
                for (int i = 0; i < indices.Length; i++)
                {
                    if (index == indices[i])
                    {
                        retval = true;
                        break;
                    }
                }
            }
            else
                retval = index == listBoxTarget.SelectedIndex;
            return retval;
        }

        /// <summary>
        /// Determines if an item that matches the specified text wildcard is selected.
        /// </summary>
        /// <param name="wildcard">The text wildcard to use to match item text. Format like *someText*.</param>	
        /// <returns>True if the matching item is selected; false if the item is not selected.</returns>
        [MemberVisibility(MemberVisibilityLevel.Studio)]
        public virtual bool IsSelected(string wildcard)
        {
            bool retval = false;
            var listBoxTarget = VerifyListBoxTarget();
            // The lookup runs before the mode check, in both modes. A wildcard with no match
            // leaves index at -1, and that value is compared as it is.
            int index = FindItem(wildcard);
            if (listBoxTarget.MultiSelect)
            {
                var indices = listBoxTarget.SelectedIndices;
                for (int i = 0; i < indices.Length; i++)
                {
                    if (index == indices[i])
                    {
                        retval = true;
                        break;
                    }
                }
            }
            else
                retval = index == listBoxTarget.SelectedIndex;
            return retval;
        }
        #endregion IsSelected

        #region VerifyListBoxTarget

        /// <summary>
        /// Verifies the current IControlTarget is a IListBoxTarget and returns it.
        /// </summary>
        /// <returns>Target instance as a IListBoxTarget.</returns>
        [MemberVisibility(MemberVisibilityLevel.InternalsVisible)]
        public virtual IListBoxTarget? VerifyListBoxTarget()
        {
            // An as-cast, which yields null instead of throwing when the verified target is some
            // other type.
            return VerifyTarget() as IListBoxTarget;
        }
        #endregion VerifyListBoxTarget
        #endregion Methods

        /// <summary>
        /// Declares IListBoxTarget as the target type this list box may bind to.
        /// </summary>
        protected override Type GetAllowedTargetType() => typeof(IListBoxTarget);
    }
}
