/*
 * Extends the select target for list boxes that allow several selections. Selection is read and
 * written per option through an Options snapshot, and click, double-click and scroll requests are
 * forwarded to the option at an index. Value joins the texts of the selected options with commas.
 */
using System;
using System.Collections.Generic;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Targets;



namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	/// <summary>
	/// Provides access to a html select element that imposes a practical limit on the 
	/// number of choices.
	/// </summary>
	public class VirtualHtmlSelectListBoxElementTarget : VirtualHtmlSelectElementTarget, IHtmlSelectListBoxElementTarget
	{
		//=======================================================================
		// Properties
		//=======================================================================
		#region Interface
        public override string VirtualClassName => "HTMLSelectListBoxElement";

        /// <summary>
		/// Gets a value indicating whether multi-selection is enabled.
		/// </summary>
		/// <value>True if control is configured for multi-selection; false otherwise.</value>
		public bool MultiSelect
		{
			// Read-only view of the native multiple attribute, exposed under the list-box
			// interface name.
			get { return Multiple; }
		}

		/// <summary>
		/// Gets or sets an array of the indices of selected items.  To deselect all items, set to an empty array.
		/// </summary>
		/// <value>Array of ints containing indices of selected items.</value>
		public int[] SelectedIndices
		{
			get
			{
				// Collects, in ascending order, every position whose option reports Selected. With
				// options 1 and 3 selected, the result is [1, 3].
				List<int> selectedIndices = new List<int>();
				IHtmlCollection options = Options;
				for(int i = 0; i < options.Length; i++)
				{
					IHtmlOptionElementTarget option = (IHtmlOptionElementTarget)options[i];
					if (option.Selected)
						selectedIndices.Add(i);
				}
				return selectedIndices.ToArray();
			}
			set
			{
				IHtmlCollection options = Options;
				for(int i = 0; i < options.Length; i++)
				{
					IHtmlOptionElementTarget option = (IHtmlOptionElementTarget)options[i];
					// Every option is written: it is selected only if its index appears in value.
					// A null or empty array clears all, and indexes outside the range match
					// nothing. For example, [2] on 4 options sets option 2 and clears 0, 1 and 3.
					option.Selected = value != null && Array.IndexOf(value, i) >= 0;
				}
			}
		}

		/// <summary>
		/// Selects or deselects the specified item, depending on param
		/// </summary>
		/// <param name="index">index of item to select or deselect</param>
		/// <param name="value">true to select item, false to deselect item</param>
		public void SetSelected(int index, bool value)
		{
			// The index goes straight to the Options indexer, so range handling is whatever that
			// collection does.
			IHtmlOptionElementTarget selectedOption = (IHtmlOptionElementTarget)Options[index];
			selectedOption.Selected = value;
		}

		/// <summary>
		/// Raises a click event on the specified item, in effect doing a mouse down, mouse up on the item
		/// </summary>
		/// <param name="index">index of the item to click</param>
		public void PerformClick(int index)
		{
			IHtmlOptionElementTarget selectedOption = (IHtmlOptionElementTarget)Options[index];
			// The click is performed by the option target itself, not by the select element.
			selectedOption.PerformClick();
		}

		/// <summary>
		/// Raises a double-click event on the specified item, in effect doing a mouse down, mouse up, click
		/// event, and doubleclick event on the item.  Additional events secondary to a double-click are not
		/// raised.
		/// </summary>
		/// <param name="index">index of the item to double-click</param>
		public void PerformDoubleClick(int index)
		{
			IHtmlOptionElementTarget selectedOption = (IHtmlOptionElementTarget)Options[index];
			// The double-click is performed by the option target at the given index.
			selectedOption.PerformDoubleClick();
		}

		/// <summary>
		/// Guarantees the specified list item is visible in the control.
		/// </summary>
		/// <param name="index">index of item to make visible</param>
		public void EnsureVisible(int index)
		{
			IHtmlOptionElementTarget selectedOption = (IHtmlOptionElementTarget)Options[index];
			// Scrolling is delegated to the option target, passing false to ScrollIntoView.
			selectedOption.ScrollIntoView(false);
		}

		#endregion

        #region Implementation of IListBoxElement

        /// <summary>
        /// Gets the value of this target. For a select list box element, this will return a comma separated list of the text of the selected option(s).
        /// </summary>
        /// <value>The value of the list box.</value>
        public override string Value
        {
            get
            {
                // Both SelectedIndices and GetItems build their own Options snapshot, and
                // positions from the first index into the texts of the second.
                int[] selectedIndices = SelectedIndices;
                if (selectedIndices.Length == 0)
                    return string.Empty;

                string selectedText = string.Empty;
                string[] items = GetItems(false);
                for (int i = 0; i < selectedIndices.Length; i++)
                {
                    if (i > 0)
                        selectedText += ",";
                    // For selected indexes [0, 2] with texts A, B and C, the loop yields "A,C";
                    // commas inside a text are not escaped.
                    selectedText += items[selectedIndices[i]];

                }
                return selectedText;
            }
        }
		#endregion
	}
}
