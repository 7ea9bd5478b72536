/*
 * Acts as a row inside a category that reports how many items are hidden from the palette. It
 * hides itself while that count is zero.
 */
using System.Windows;

namespace Torrovio.ObjectExplorer.Models;

public class ObjectExplorerHiddenItemsCountCategoryModel : ObjectExplorerCategoryModel
{
    public override Visibility HiddenItemCountVisibility => this.HiddenItemCount <= 0
                                                                ? Visibility.Collapsed
                                                                : Visibility.Visible;

    public override bool HiddenFromPalette
    {
        get => this.HiddenItemCount == 0 || base.HiddenFromPalette;
        set => base.HiddenFromPalette = value;
    }

    /// <summary>
    /// Reports itself as less than any other item, whatever that item is.
    /// </summary>
    protected override int Compare(ObjectExplorerItemModel other) => -1;
}
