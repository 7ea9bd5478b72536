using System;
using System.Collections;
using System.ComponentModel;
using System.Linq;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using Torrovio.RaltaRix;

namespace RaltaRix.Adapters.Web.WebBase.Controls;


/// <summary>
/// Summary description for OptionItem.
/// </summary>
public class Option
{
    private readonly IHtmlOptionElementTarget mOption;

    /// <summary>
    /// Only OptionCollection builds these, wrapping a target it has just read. The target is not
    /// checked for null.
    /// </summary>
    internal Option(IHtmlOptionElementTarget option)
    {
        mOption = option;
    }

    /// <summary>
    /// Gets or sets the option text.
    /// </summary>
    /// <value>A string value.  The display text.</value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public string? Text
    {
        // Each read and write goes straight to the target, and nothing is cached in this wrapper.
        get => mOption.Text;
        set => mOption.Text = value;
    }

    /// <summary>
    /// Gets or sets the option value.
    /// </summary>
    /// <value>A string value.  The value to associate when an option it selected when an HTML form gets submitted</value>
    [Sensitive]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public string? Value
    {
        get => mOption.Value;
        set => mOption.Value = value;
    }

    /// <summary>
    /// Gets or sets a value indicating whether or not this option is selected.
    /// </summary>
    /// <value>A bool value.  True indicates the option is selected</value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public bool Selected
    {
        get => mOption.Selected;
        set => mOption.Selected = value;
    }

    /// <summary>
    /// Gets the index of the option.
    /// </summary>
    /// <value>An int value.  The index for the option in the options owning collection</value>
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [Browsable(false)]
    [MemberVisibility(MemberVisibilityLevel.SemiPublic)]
    public int Index => mOption.Index;
}

/// <summary>
/// A collection for list item targets.
/// </summary>
[ListType(typeof(Option))]
public class OptionCollection : ICollection
{
    /// <summary>
    /// Holds the Select rather than a snapshot, so Count and the indexer re-query the page on every
    /// call.
    /// </summary>
    private readonly Select mSelect;

    public OptionCollection(Select select)
    {
        mSelect = select;
    }

    bool ICollection.IsSynchronized => false;

    /// <summary> 
    /// Gets the 
    /// <see cref="Option" /> at the specified index.
    /// </summary>
    /// <param name="index"> The index of the option to retrieve. </param>
    /// <value>
    /// The
    /// <see cref="Option" /> for the target at the index.
    /// </value>
    public Option? this[int index]
    {
        get
        {
            Option? opt = null;
            // Returns null instead of throwing when there is no select element or the index is
            // outside 0..Count-1. For example, with Count 3, index 3 gives null.
            if (mSelect.SelectElement != null
                && index < Count
                && index > -1)
            {
                // A new Option is created on every read, so two reads of the same index return
                // different wrapper objects.
                var item = (IHtmlOptionElementTarget)mSelect.SelectElement.Options[index]!;
                opt = new Option(item);
            }

            return opt;
        }
    }

    public int Count
    {
        get
        {
            int count = 0;

            if (mSelect.SelectElement != null)
            {
                // LINQ Count() enumerates the option targets each time it is called.
                count = mSelect.SelectElement.Options.Count();
            }

            return count;
        }
    }

    void ICollection.CopyTo(Array array, int index)
    {
        // Count is re-evaluated each pass, so copying n options runs the option enumeration n+1
        // times, plus once more per indexer call.
        for (int i = 0; i < Count; i++)
        {
            // An entry is null if the select element disappears during the copy.
            array.SetValue(this[i], index++);
        }
    }

    object ICollection.SyncRoot => this;

    public IEnumerator GetEnumerator()
    {
        // Enumeration walks a copied array, so changes on the page after this call are not seen.
        var items = new Option[Count];
        ((ICollection)this).CopyTo(items, 0);
        return items.GetEnumerator();
    }
}
