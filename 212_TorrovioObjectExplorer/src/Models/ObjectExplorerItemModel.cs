/*
 * Models one node of the explorer tree: a bindable item holding display data, a sorted child
 * collection, palette-hidden counts and match state. Setters also announce any derived property
 * that reads them, such as Match or HiddenItemCountVisibility, so bound views refresh. Children
 * stay ordered through Compare. Adding or removing a child makes every child recompute its
 * hidden-item display, because that display depends on its siblings.
 */
using System.Collections.Specialized;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using RaltaRix.Design;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.Studio.Shared.Collections;
using Torrovio.Studio.Shared.Extensions;

namespace Torrovio.ObjectExplorer.Models;

[DebuggerDisplay("{Name,nq}, {ComponentId}, Count = {Items.Count}")]
public class ObjectExplorerItemModel : ModelBindableBase, IComparable, IComparable<ObjectExplorerItemModel>
{
    private string mName;
    [NonSerialized]
    private ImageSource mImage;
    private int mMatchCount;
    private bool mUseKeys;
    private bool mUseQuery;
    private bool mHiddenFromPalette;
    private int mHiddenItemCount;
    private bool mIsUIConnector = false;
    /// <summary>
    /// Defaults to true, so Match reports a status until a caller turns this off.
    /// </summary>
    private bool mShowMatchStatus = true;

    public SortedObservableCollection<ObjectExplorerItemModel> Items { get; } = new();

    public ObjectExplorerItemModel()
    {
        // Subscribed in the base constructor, which the id constructor chains to, so every
        // instance reacts to changes in its children.
        this.Items.CollectionChanged += this.Items_CollectionChanged;
    }

    public ObjectExplorerItemModel(ComponentIdentity designComponentId)
        : this()
    {
        // A null or empty id is rejected; the parameterless constructor leaves DesignComponentId
        // unset instead.
        if (ComponentIdentity.IsNullOrEmpty(designComponentId))
        {
            throw new ArgumentNullException(nameof(designComponentId));
        }

        this.DesignComponentId = designComponentId;
    }

    public string Name
    {
        get => this.mName;
        set
        {
            this.mName = value;
            this.RaisePropertyChanged();
        }
    }

    public ImageSource Image
    {
        get => this.mImage;
        set
        {
            this.mImage = value;
            this.RaisePropertyChanged();
        }
    }

    public bool ShowMatchStatus
    {
        get => this.mShowMatchStatus;
        set
        {
            this.mShowMatchStatus = value;
            this.RaisePropertyChanged();
        }
    }

    public ObjectExplorerItemModel Parent { get; set; }

    /// <summary>
    ///     Component id of the design component for which this model was created. Not all components have a design component
    ///     associated
    /// </summary>
    public ComponentIdentity DesignComponentId { get; set; }

    /// <summary>
    ///     Component id of the design component received from the design provider.
    /// </summary>
    public ComponentIdentity ComponentId { get; set; }

    /// <summary>
    ///     Type of the IDesignProvider component.
    /// </summary>
    public Type ComponentType { get; set; }

    public virtual int Count => this.Items.Count;

    public virtual Visibility CountVisibility => Visibility.Collapsed;

    public bool IsSelfReference { get; set; }

    public virtual bool HiddenFromPalette
    {
        get => this.mHiddenFromPalette;
        set
        {
            this.mHiddenFromPalette = value;
            this.RaisePropertyChanged();
        }
    }

    public int HiddenItemCount
    {
        get => this.mHiddenItemCount;
        set
        {
            // The equality test runs on the raw value before clamping, so setting -3 stores 0 and
            // still raises notifications when the count was already 0.
            if (value == this.mHiddenItemCount)
            {
                return;
            }

            if (value < 0)
            {
                value = 0;
            }

            this.mHiddenItemCount = value;
            // HiddenFromPalette is announced too, because the hidden-items count subclass derives
            // it from this count.
            this.RaisePropertyChanged(nameof(this.HiddenFromPalette));
            this.RaisePropertyChanged(nameof(this.HiddenItemCount));
            this.RaisePropertyChanged(nameof(this.HiddenItemCountVisibility));
        }
    }

    public virtual Visibility HiddenItemCountVisibility
    {
        get
        {
            // Visible only when three things hold: the count is nonzero, the parent is a category
            // that supports hidden items, and that category holds more than two children including
            // a hidden-items count row. With just that row and one item it stays collapsed.
            if (this.HiddenItemCount == 0)
            {
                return Visibility.Collapsed;
            }

            if (!(this.Parent is ObjectExplorerCategoryModel category && category.SupportsHiddenItems))
            {
                return Visibility.Collapsed;
            }

            if (category.Items.Count <= 2 || !category.Items.Any(item => item is ObjectExplorerHiddenItemsCountCategoryModel))
            {
                return Visibility.Collapsed;
            }

            return Visibility.Visible;
        }
    }

    /// <summary>
    /// Hidden-items count rows are skipped even though their own HiddenFromPalette is true whenever
    /// their count is 0.
    /// </summary>
    public virtual bool ContainsHiddenChildren => this.Items.Any(i =>
                                                                     i.HiddenFromPalette &&
                                                                     !(i is ObjectExplorerHiddenItemsCountCategoryModel));

    public bool IsUIConnector
    {
        get => this.mIsUIConnector;
        set
        {
            this.mIsUIConnector = value;
            this.RaisePropertyChanged();
        }
    }

    #region Matching

    public MatchStatus Match
    {
        get
        {
            // With UseKeys false, MatchCount 1 gives Matched and 3 gives MatchedMultiple. With
            // UseKeys true, any positive count gives MatchedClone. A count of 0 or below always
            // gives None.
            if (!this.ShowMatchStatus)
                return MatchStatus.None;

            if (!this.UseKeys && this.MatchCount == 1)
                return MatchStatus.Matched;
            if (!this.UseKeys && this.MatchCount > 1)
                return MatchStatus.MatchedMultiple;
            if (this.UseKeys && this.MatchCount > 0)
                return MatchStatus.MatchedClone;
            return MatchStatus.None;
        }
    }


    public int MatchCount
    {
        get => this.mMatchCount;
        set
        {
            this.mMatchCount = value;
            this.RaisePropertyChanged();
            // Match is derived from MatchCount and UseKeys, so it is announced again on each
            // change.
            this.RaisePropertyChanged(nameof(this.Match));
        }
    }


    public bool UseKeys
    {
        get => this.mUseKeys;
        set
        {
            this.mUseKeys = value;
            this.RaisePropertyChanged();
            // UseKeys and UseQuery each announce the other as well, so bindings on either one
            // re-read both.
            this.RaisePropertyChanged(nameof(this.UseQuery));
            this.RaisePropertyChanged(nameof(this.Match));
        }
    }

    public bool UseQuery
    {
        get => this.mUseQuery;
        set
        {
            this.mUseQuery = value;
            this.RaisePropertyChanged(nameof(this.UseKeys));
            this.RaisePropertyChanged();
            this.RaisePropertyChanged(nameof(this.Match));
        }
    }

    #endregion

    #region IComparable Members

    public int CompareTo(object obj)
    {
        // A non-item argument becomes null through the cast, and Compare treats null as equal.
        return this.Compare(obj as ObjectExplorerItemModel);
    }

    public int CompareTo(ObjectExplorerItemModel other)
    {
        return this.Compare(other);
    }

    protected virtual int Compare(ObjectExplorerItemModel other)
    {
        // Missing names compare as equal rather than throwing, so unnamed items keep no defined
        // order.
        if (other == null || this.Name == null || other.Name == null)
        {
            return 0;
        }

        // Self-references sort before all other items. Otherwise names compare ordinally and
        // ignore case, so "alpha" comes before "Beta".
        if (!this.IsSelfReference && other.IsSelfReference)
        {
            return 1;
        }

        if (this.IsSelfReference && !other.IsSelfReference)
        {
            return -1;
        }

        return string.Compare(this.Name, other.Name, StringComparison.OrdinalIgnoreCase);
    }

    #endregion

    public void UpdateName(string name)
    {
        // Empty names are rejected as well, also with ArgumentNullException.
        if (string.IsNullOrEmpty(name))
        {
            throw new ArgumentNullException(nameof(name));
        }

        this.Name = name;
        if (this.Parent != null)
        {
            // Name is the sort key, so the item is handed to the parent's sorted collection after
            // the change; a root item without a Parent is only renamed.
            this.Parent.Items.Update(this);
        }
    }

    /// <summary>
    /// Called from the parent's collection handler, because both properties depend on siblings or
    /// children rather than on this item's own setters.
    /// </summary>
    public void UpdateHiddenChildren()
    {
        this.RaisePropertyChanged(nameof(this.ContainsHiddenChildren));
        this.RaisePropertyChanged(nameof(this.HiddenItemCountVisibility));
    }

    private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
        // Add and Remove change the sibling count, so every child re-evaluates
        // HiddenItemCountVisibility, which needs more than two children. Reset only refreshes this
        // item's Count, and Replace or Move raise nothing.
        if (e.Action == NotifyCollectionChangedAction.Add || e.Action == NotifyCollectionChangedAction.Remove)
        {
            this.Items?.ForEach(item => item.UpdateHiddenChildren(), false);

            this.RaisePropertyChanged(nameof(this.Count));
            this.RaisePropertyChanged(nameof(this.CountVisibility));
        }
        else if (e.Action == NotifyCollectionChangedAction.Reset)
        {
            this.RaisePropertyChanged(nameof(this.Count));
            this.RaisePropertyChanged(nameof(this.CountVisibility));
        }
    }
}
