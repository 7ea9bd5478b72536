/*
 * Reads and edits a PDF list box form field through the field dictionary that every member fetches
 * again from Connector.GetListBoxField. Options come from the /Opt array, where each entry is
 * either a plain string or integer, or a pair array of display text and saved value. VisibleItems
 * takes the first element of a pair and Items takes the second. The selection is kept in two
 * places that must stay in step: /I holds the selected indices, and the field value and /V hold
 * the display text of the first selected index. Writers call ValidateCanModify before any change
 * and finish with AssureNeedAppearances and MarkDirty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

using Drawing = System.Drawing;
using Com = System.Runtime.InteropServices.ComTypes;
using Runtime = System.Runtime.InteropServices;
using AcroForms = PdfSharp.Pdf.AcroForms;

namespace RaltaRix.Pdf.PdfConnector
{
    using Pdf = PdfSharp.Pdf;

    #region ListBoxField
    #region Implementation
    /// <summary>
	/// The listbox form field
	/// </summary>
	[ToolboxBitmap(typeof(ListBox))]
	[DesignerCategory("Code")]
	[ToolboxItem(false)]
    [DefaultConnectableMember("SelectedItem", MemberTypes.Property)]
	public class ListBoxField : FormField
	{
		#region Constructors

	    /// <summary>
        /// Constructor with no arguments
        /// </summary>
		public ListBoxField() { }

	    /// <summary>
	    /// Constructor
	    /// </summary>
        /// <param name="fieldName">Name of the field</param>
        /// <param name="pageNumber">Page Number, must be a value greater than 0</param>
        /// <param name="left">The left cordinate of the bounding rectangle. Absolute location in the pdf</param>
        /// <param name="right">The right cordinate of the bounding rectangle. Absolute location in the pdf</param>
        /// <param name="top">The top cordinate of the bounding rectangle. Absolute location in the pdf</param>
        /// <param name="bottom">The bottom cordinate of the bounding rectangle. Absolute location in the pdf</param>
        public ListBoxField(string fieldName, int pageNumber, float left, float right, float top, float bottom)
            : base(fieldName, pageNumber, left, right, top, bottom) { }

        /// <summary>
		/// Constructs from the specified field.
		/// </summary>
		/// <param name="field">The field.</param>
		public ListBoxField(ListBoxField field) : base(field) { }

        #endregion
	    #region Values
        /// <summary>
	    /// The visible list options.
	    /// </summary>
	    /// <value>The items.</value>
	    private string[] VisibleItems
	    {
	        // Builds the display texts from /Opt. It returns null when /Opt is missing or is not
	        // an array, and the SelectedIndex setter and DeselectItem index the result directly.
	        // Example: /Opt [(a) [(Blue) (b)] 7] gives {"a", "Blue", "7"}.
	        get
	        {
	            if (Connector == null)
	            {
	                throw new DocumentTypeValueNotCreatedException(this);
	            }

	            var dict = Connector.GetListBoxField(this, true);

	            var opt = dict.Elements["/Opt"] as Pdf.PdfArray;
	            if (opt == null)
	            {
	                return null;
	            }

	            var lst = new List<string>();
	            for (var i = 0; i < opt.Elements.Count; i++)
	            {
	                var val = opt.Elements[i];
	                var valAsArray = val as Pdf.PdfArray;
	                if (valAsArray != null)
	                {
	                    // An empty pair array is skipped, so after it the positions in the result
	                    // no longer match the positions in /Opt.
	                    if (valAsArray.Elements.Count < 1)
	                    {
	                        continue;
	                    }
	                    //grab the first element, it is the description to display
	                    val = valAsArray.Elements[0];
	                }

	                var valAsString = val as Pdf.PdfString;
	                if (valAsString != null)
	                {
	                    lst.Add(valAsString.Value);
	                }
	                else
	                {
	                    // An entry that is neither a string nor an integer is dropped without any
	                    // error.
	                    var valAsInt = val as Pdf.PdfInteger;
	                    if (valAsInt != null)
	                    {
	                        lst.Add(valAsInt.Value.ToString());
	                    }
	                }
	            }

	            return lst.ToArray();
	        }
	    }

		/// <summary>
		/// Returns true if MultiSelect is set.
		/// </summary>
		/// <value></value>
        [Description("Whether the listbox can select multiple values or not.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
		public bool MultiSelect
		{
			// Reads the /Ff field flags. A missing or non-integer /Ff is treated as single select.
			get
			{
				if (Connector == null)
				{
					throw new DocumentTypeValueNotCreatedException(this);
				}

			    var dict = Connector.GetListBoxField(this, true);

                var optionFlags = dict.Elements["/Ff"] as Pdf.PdfInteger;
                if (optionFlags == null)
                {
                    return false;
                }
                var options = optionFlags.Value;
                // The mask 0x200000 is 1 << 21. For example, /Ff 2097152 gives true and /Ff 0
                // gives false.
                var bits = Convert.ToUInt32(options);

                //21st bit- MultiSelect
                //http://partners.adobe.com/public/developer/en/pdf/PDFReference16.pdf
                return (bits & 0x200000) != 0;
			}
		}

        /// <summary>
        /// Gets or sets the index of the selected item of the list box.
        /// </summary>
        /// <value>The selected index or -1 if none is selected.</value>
        [Description("Text of the list box.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectedIndex
        {
            // Returns the first entry of /I, which for multi-select is the lowest index because
            // the setter inserts in sorted order. It returns -1 when /I is absent.
            get
            {
                var indices = SelectedIndices;
                if (indices.Length == 0)
                {
                    return -1;
                }
                return indices[0];
            }
            // A value of -1 clears the selection, and any other value selects that index. For
            // multi-select, a new index is added to the existing selection rather than replacing
            // it.
            set
            {
                if (Connector == null)
                {
                    throw new DocumentTypeValueNotCreatedException(this);
                }
                Connector.ValidateCanModify(this);

                var dict = Connector.GetListBoxField(this, true);

                // The range check runs only after ValidateCanModify and the dictionary lookup, so
                // an unmodifiable field fails on that check first.
                if (value < -1)
                {
                    throw new Torrovio.Exceptions.BaseApplicationException("Value cannot be less than -1!");
                }

                // Clearing the selection is only allowed for multi-select; a single-select list
                // throws here. Both /I and the value are reset so that neither still holds the old
                // selection.
                if (value == -1)
                {
                    //this is a single select, deselect the only selected index

                    if (!MultiSelect)
                    {
                        throw new IndexOutOfRangeException("-1 is not a valid index for a single selection Listbox.");
                    }

                    //NOTE: setting the MultiSelect can turn a single select into a multi select, since there are two ways
                    //to create a selection, it is the safest to use both.

                    //case "I":
                    //create new indices array
                    dict.Elements.Remove("/I");       //bug249044

                    //case "V":
                    //set empty string                                    
                    dict.Value = new Pdf.PdfString(string.Empty);
                    Connector.AssureNeedAppearances();
                    Connector.MarkDirty();
                }
                else
                {
                    // The upper bound is Items.Length, which counts saved values, yet the same
                    // index is used below to read VisibleItems.
                    if (value >= Items.Length)
                    {
                        throw new IndexOutOfRangeException("Value exceeds the bounds of the options array!");
                    }

                    //NOTE: setting the MultiSelect can turn a single select into a multi select, since there are two ways
                    //to create a selection, it is the safest to use both.

                    var array = dict.Elements.GetArray("/I");
                    // When there is no /I yet, a one-element array is created that belongs to the
                    // same document as the field.
                    if (array == null)
                    {
                        array = new Pdf.PdfArray(dict.Owner);
                        array.Elements.Add(new Pdf.PdfInteger(value));
                        dict.Elements.Add("/I", array);
                    }
                    else
                    {
                        // Single select replaces the contents of /I. Multi-select inserts the
                        // index at its sorted position. Example: /I [1 4] with value 3 gives
                        // newIndices [1,3,4]; IndexOf(3) is 1, so /I becomes [1 3 4].
                        if (!MultiSelect)
                        {
                            array.Elements.Clear();
                            array.Elements.Add(new Pdf.PdfInteger(value));
                        }
                        else
                        {
                            // The copy is read from /I before the insert. An index that is already
                            // selected returns early, leaving /V unchanged and the document not
                            // marked dirty.
                            var newIndices = SelectedIndices.ToList();
                            if (newIndices.Contains(value))
                            {
                                return;
                            }

                            //get an array of the currently selected indices, append the index to the list
                            //sort the array of selected indices, add the new index at its proper place

                            newIndices.Add(value);
                            newIndices.Sort();

                            var index = newIndices.IndexOf(value);

                            array.Elements.Insert(index, new Pdf.PdfInteger(value));
                        }
                    }

                    //case "V":
                    var newPdfString = MultiSelect
                                    ? new Pdf.PdfString(VisibleItems[(array.Elements[0] as Pdf.PdfInteger).Value])
                                    : new Pdf.PdfString(VisibleItems[value]);
                    // For multi-select, the text stored is that of the lowest selected index, not
                    // of the index just added. Example: /I [1 3 4] stores VisibleItems[1]. The
                    // field value and /V receive the same string object.
                    dict.Value = newPdfString;
                    dict.Elements["/V"] = newPdfString;

                    //case "I":
                    dict.Elements["/I"] = array;

                    // Need to get rid of the /TI or else acrobat will open on this page
                    dict.Elements.Remove("/TI");

                    // Runs after /TI is removed, so the final state of the dictionary is what gets
                    // flagged.
                    Connector.AssureNeedAppearances();
                    Connector.MarkDirty();
                }
            }
        }

		/// <summary>
		/// Gets the indices of the selected items in the list box.
		/// </summary>
		/// <value>The selected indices.</value>
        [Description("Selected indices of the list box.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public int[] SelectedIndices
        {
            // Copies /I into a new int array and returns an empty array when /I is missing. Each
            // entry is cast to PdfInteger, so a non-integer entry throws InvalidCastException.
            get
            {
                if (Connector == null)
                {
                    throw new DocumentTypeValueNotCreatedException(this);
                }

                var dict = Connector.GetListBoxField(this, true);

                var indices = dict.Elements.GetArray("/I");
                var newIndices = new List<int>();
                if (indices == null)
                {
                    return newIndices.ToArray();
                }
                foreach (var val in indices)
                {
                    newIndices.Add(((Pdf.PdfInteger) val).Value);
                }
                return newIndices.ToArray();
            }
        }

		/// <summary>
		/// Gets a string indicating the selected item of the list box.
		/// </summary>
		/// <value>The selected item or an empty string if none is selected.</value>
        [Description("Selected item of the list box.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public string SelectedItem
        {
            // Maps the first selected index through Items, so the result is the saved value, not
            // the display text. It returns an empty string when /I is empty or missing.
            get
            {
                var indices = SelectedIndices;
                if ((indices != null && indices.Length == 0) || indices[0] == -1)
                {
                    return string.Empty;
                }
                
                return Items[indices[0]];
            }
        }


		/// <summary>
		/// Gets an array containing the selected items of the list box. Empty array if none are selected.
		/// </summary>
		/// <value>The selected items.</value>
        [Description("Selected items of the list box.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
		public string[] SelectedItems
		{
			// Returns the saved values in the order the indices appear in /I.
			get
			{
                //fire the retrieval flow
                var indices = SelectedIndices;
                if ((indices != null && indices.Length == 0) || indices[0] == -1)
				{
					return new string[0];
				}
			    var visItems = new List<string>();
			    foreach (var index in indices)
			    {
			        visItems.Add(Items[index]);
			    }

			    return visItems.ToArray();
			}
		}

		/// <summary>
		/// Gets all of the items.
		/// </summary>
		/// <value>The items.</value>
        [Description("Items of the list box.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
		public string[] Items
		{
			// Collects the saved values from /Opt. A plain entry is used as it is, and a pair
			// contributes its second element.
			get
			{
				if (Connector == null)
				{
					throw new DocumentTypeValueNotCreatedException(this);
				}

			    var dict = Connector.GetListBoxField(this, true);
			    var items = new List<string>();

			    var opt = dict.Elements["/Opt"] as Pdf.PdfArray;
			    if (opt != null)
			    {
			        for (var i = 0; i < opt.Elements.Count; i++)
			        {
			            var val = opt.Elements[i];
			            var valAsArray = val as Pdf.PdfArray;
			            if (valAsArray != null)
			            {
			                // A pair array with fewer than two elements is skipped, which shifts
			                // the positions of later entries in the result.
			                if (valAsArray.Elements.Count < 2)
			                {
			                    continue;
			                }
			                //grab the second element it is the value to save, the first element is the description to display
			                val = valAsArray.Elements[1];
			            }

			            var valAsString = val as Pdf.PdfString;
			            if (valAsString != null)
			            {
			                items.Add(valAsString.Value);
			            }
			            else
			            {
			                var valAsInt = val as Pdf.PdfInteger;
			                if (valAsInt != null)
			                {
			                    items.Add(valAsInt.Value.ToString());
			                }
			            }
			        }
			    }
			    else
			    {
			        // When /Opt is not an array, the result holds the single value returned by
			        // GetString("/Opt").
			        items.Add(dict.Elements.GetString("/Opt"));
			    }

			    return items.ToArray();	            
			}
		}

        /// <summary>
        /// Returns a bool if the form field has been created.
        /// </summary>
        [Description("Returns a bool if the form field has been created.")]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public override bool IsCreated
        {
            // This is the only lookup made with false, and it reports false instead of throwing
            // when there is no connector or no field dictionary.
            get
            {
                if (Connector == null)
                {
                    return false;
                }
                return Connector.GetListBoxField(this, false) != null;
            }
        }

        #endregion

        /// <summary>
        /// Selects the index in the list box. 
        /// </summary>
        /// <param name="index"></param>
        [Description("Selects the index in the list box.")]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public void SelectItem(int index)
        {
            // Checks IsCreated rather than only the connector, and then hands off to the
            // SelectedIndex setter. Because -1 is rejected here, this method can never clear a
            // selection. On a multi-select list it adds to the selection.
            if (!IsCreated)
            {
                throw new DocumentTypeValueNotCreatedException(this);
            }

            if (index < 0)
            {
                throw new Torrovio.Exceptions.BaseApplicationException("Value cannot be less than 0!");                
            }

            SelectedIndex = index;
        }

        /// <summary>
        /// Deselects the index in the list box. 
        /// </summary>
        /// <param name="index"></param>
        [Description("Deselects the index in the list box.")]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public void DeselectItem(int index)
        {
            // Does nothing for a single-select list, when /I is missing, or when the index is not
            // currently selected.
            if (Connector == null)
            {
                throw new DocumentTypeValueNotCreatedException(this);
            }
            Connector.ValidateCanModify(this);

            var dict = Connector.GetListBoxField(this, true);

            if (index < 0)
            {
                throw new Torrovio.Exceptions.BaseApplicationException("Value cannot be less than 0!");
            }

            if (!MultiSelect)
            {
                return;
            }

            //NOTE: this is only an action for Multiselect listboxes, as such, its indices should
            //be stored in an array

            var array = dict.Elements["/I"] as Pdf.PdfArray;
            if (array == null)
            {
                return;
            }

            // Maps each stored index to its own PdfItem so that the exact object can be removed
            // from /I. If /I holds the same index twice, Dictionary.Add throws ArgumentException.
            var dictionary = new Dictionary<int, Pdf.PdfItem>();
            foreach (var item in array)
            {
                var yes = (Pdf.PdfInteger) item;
                dictionary.Add(yes.Value, item);
            }

            if (!dictionary.Keys.Contains(index))
            {
                return;
            }

            var pdfItem = dictionary[index];
            array.Elements.Remove(pdfItem);

            // Removing the last index deletes /I and empties the value, matching the -1 path of
            // SelectedIndex. Otherwise /V is moved to the display text of the new first index.
            if (array.Elements.Count == 0)
            {
                dict.Elements.Remove("/I"); //bug249044
                dict.Value = new Pdf.PdfString(string.Empty);
            }
            else
            {
                dict.Elements["/I"] = array;
                var newPdfString = new Pdf.PdfString(VisibleItems[(array.Elements[0] as Pdf.PdfInteger).Value]);
                dict.Value = newPdfString;
                dict.Elements["/V"] = newPdfString;
            }

            // Runs on both branches, so any removal flags the document.
            Connector.AssureNeedAppearances();
            Connector.MarkDirty();
        }

        /// <summary>
        /// Deselects the item in the list box.
        /// </summary>
        /// <param name="wildCard">The wild card to look for in the list item.</param>
        [Description("Deselects the item in the list box.")]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public void DeselectItem(string wildCard)
        {
            // Deselects only the first selected item whose saved value contains the wildcard,
            // compared without regard to case. It does nothing for single-select lists or when
            // IsSelected finds no match.
            if (Connector == null)
            {
                throw new DocumentTypeValueNotCreatedException(this);
            }
            Connector.ValidateCanModify(this);

            var dict = Connector.GetListBoxField(this, true);

            if (!MultiSelect)
            {
                return;
            }

            //NOTE: this is only an action for Multiselect listboxes, as such, its indices should
            //be stored in an array

            if (IsSelected(wildCard))
            {
                var varray = dict.Elements["/V"] as Pdf.PdfArray;
                // Continues only when /V is an array or a string.
                if (varray != null || dict.Elements["/V"] is Pdf.PdfString)
                {
                    var items = SelectedItems;
                    var index = -1;
                    foreach (var item in items)
                    {
                        if (item.ToLowerInvariant().Contains(wildCard.ToLowerInvariant()))
                        {
                            // IndexOf returns the first equal entry in Items, so duplicate saved
                            // values always resolve to the earliest position.
                            index = Items.ToList().IndexOf(item);
                            DeselectItem(index);
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if the index is selected. False otherwise.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        [Description("Returns true if the index is selected.")]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public bool IsSelected(int index)
        {
            // A negative index always returns false without touching the connector.
            if (index < 0)
            {
                return false;
            }
            var selectedIndices = SelectedIndices;
            return selectedIndices.Contains(index);
        }

        /// <summary>
        /// Returns true if the item is selected. False otherwise.
        /// </summary>
        /// <param name="wildCard"></param>
        /// <returns></returns>
        [Description("Returns true if the item is selected.")]
        [MemberVisibility(MemberVisibilityLevel.Private)]
        public bool IsSelected(string wildCard)
        {
            // When /V is an array, the wildcard is matched against SelectedItems without regard to
            // case. Otherwise string.Contains on SelectedItem is case-sensitive. Example: with
            // "Blue" selected and the wildcard "blu", the array branch returns true but the other
            // branch returns false.
            if (Connector == null)
            {
                throw new DocumentTypeValueNotCreatedException(this);
            }

            var dict = Connector.GetListBoxField(this, true);

            var vArray = dict.Elements["/V"] as Pdf.PdfArray;
            if (vArray != null)
            {
                var items = SelectedItems;
                foreach (var item in items)
                {
                    if (item.ToLowerInvariant().Contains(wildCard.ToLowerInvariant()))
                    {
                        return true;
                    }
                }
            }
            else
            {
                return SelectedItem.Contains(wildCard);
            }

            return false;
        }
	    #endregion
    }
    #endregion
}
