using RaltaRix.Adapters.Targets;
using System;

namespace RaltaRix.Adapters.Controls
{
  /// <summary>
  /// Provides data for the <see cref="ListView.ItemClicked"/>, and 
  /// <see cref="ListView.ItemSelected"/> events.
  /// </summary>
  public class ListViewItemEventArgs : EventArgs
  {
    //
    // PRIVATE
    //
    private ListViewItem mItem;

    //
    // PUBLIC
    //
    /// <summary>
    /// Constructs an event object for a <see cref="RaltaRix.Adapters.Controls.ListView.ItemClicked"/> and 
    /// <see cref="RaltaRix.Adapters.Controls.ListView.ItemSelected"/> event.
    /// </summary>
    /// <param name="item">The item that was acted upon.</param>
    public ListViewItemEventArgs(ListViewItem item)
    {
      mItem = item;
    }

    /// <summary>
    /// Gets the item that was acted upon.
    /// </summary>
    /// <value>A <see cref="RaltaRix.Adapters.Controls.ListViewItem" /> item.</value>
    public ListViewItem Item
    {
      get { return mItem; }
    }
  }

  /// <summary>
  /// Represents an item in a <see cref="RaltaRix.Adapters.Controls.ListView"/>. Provides a framework-like interface for manipulating list-view items.
  /// </summary>
  public class ListViewItem
  {
    private ListView mListView;
    private string mText;
    private string mFullText;
    private string[] mSubItems;
    private string[] mAllItems;
    private IListViewTargetItem mItem;

    /// <summary>
    /// Constructs an instance of a list-view item using a parent list-view and a target list-view item.
    /// </summary>
    /// <param name="listView">The parent <see cref="RaltaRix.Adapters.Controls.ListView"/> control.</param>
    /// <param name="item">The target representing the list-view item.</param>
    public ListViewItem(ListView listView, IListViewTargetItem item)
    {
      mItem = item;
      // listView must be non-null. The constructor reads its Separator, and every action verifies
      // the parent's target first.
      mListView = listView;
      mText = mItem.Text;
      // The texts are copied once here. Text, SubItems, AllItems and FullText keep these values,
      // while Selected and every action go to the live target item. The SubItems value returned by
      // the target must be non-null.
      mSubItems = mItem.SubItems;

      // set the item for all items array
      // to the primary text for the list-view
      // item and also add the sub-items.
      mAllItems = new string[mSubItems.Length + 1];
      // AllItems puts the primary text first and the sub-items after it. Text "A" with SubItems
      // {"x", "y"} gives {"A", "x", "y"}. FullText joins only the sub-items, giving "x,y" with the
      // default separator.
      mAllItems[0] = mText;
      if (mSubItems.Length > 0)
      {
        // copy the values from the sub-items
        // into the remaining blank array values
        // in the all items array.
        mSubItems.CopyTo(mAllItems, 1);
      }

      // join all the items of the sub-item collection
      // into a separator-delimited string.
      mFullText = string.Join(mListView.Separator, mSubItems);
    }

    //
    // PUBLIC
    //
    /// <summary>
    /// Gets the primary text of the list-view item.
    /// </summary>
    /// <value>A <see cref="System.String"/> object.</value>
    public string Text
    {
      get { return mText; }
    }

    /// <summary>
    /// Gets a separator-delimited collection of all text values in the item's sub items.
    /// </summary>
    /// <value>A <see cref="System.String"/> object.</value>
    public string FullText
    {
      get { return mFullText; }
    }

    /// <summary>
    /// Gets a collection of strings containing the sub-item text values of the item.
    /// </summary>
    /// <value>A <see cref="System.String"/> array.</value>
    public string[] SubItems
    {
      get { return mSubItems; }
    }

    /// <summary>
    /// Gets a collection of strings containing the text values of the primary text
    /// and the sub-items texts of the item. 
    /// </summary>
    /// <value>A <see cref="System.String"/> array.</value>
    public string[] AllItems
    {
      get { return mAllItems; }
    }

    /// <summary>
    /// Gets a value indicating whether this item is selected in the list-view.
    /// </summary>
    /// <value><b>true</b> when selected; otherwise, <b>false</b>.</value>
    public bool Selected
    {
      get { return mItem.Selected; }
    }

    /// <summary>
    /// Gets the text of the item by its sub-item index.
    /// </summary>
    /// <param name="index">A <see cref="System.Int32"/> index of the sub item.</param>
    /// <returns>The sub-item text, or an empty string when the index is out of range.</returns>
    public string GetSubItemText(int index)
    {
      // The index is into SubItems, not AllItems, so 0 is the first sub-item rather than the
      // primary text.
      if ((index > -1) && (index < mSubItems.Length))
        return mSubItems[index];

      return "";
    }

    /// <summary>
    /// Performs a single-click gesture on the list-view item.
    /// </summary>
    public void PerformClick()
    {
      mListView.VerifyListViewTarget();
      mItem.PerformClick();
    }

    /// <summary>
    /// Performs a double-click gesture on the list-view item.
    /// </summary>
    public void PerformDoubleClick()
    {
      mListView.VerifyListViewTarget();
      mItem.PerformDoubleClick();
    }

    /// <summary>
    /// Performs a single-click gesture on the sub item of the list-view item.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32"/> index of the sub-item to click.</param>
    /// <returns><b>true</b> if the column index is found; otherwise, <b>false</b>.</returns>
    public bool PerformSubItemClick(int index)
    {
      // The returned target is not used. The call only verifies the parent's binding before the
      // item is touched.
      mListView.VerifyListViewTarget();

      // The range test uses the sub-item count copied at construction. False means the index fell
      // outside that snapshot and no click was requested.
      if ((index > -1) && (index < mSubItems.Length))
      {
        mItem.PerformSubItemClick(index);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Performs a double-click gesture on the sub item of the list-view item.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32"/> index of the sub-item to click.</param>
    /// <returns><b>true</b> if the column index is found; otherwise, <b>false</b>.</returns>
    public bool PerformSubItemDoubleClick(int index)
    {
      mListView.VerifyListViewTarget();

      if ((index > -1) && (index < mSubItems.Length))
      {
        mItem.PerformSubItemDoubleClick(index);
        return true;
      }

      return false;
    }

    /// <summary>
    /// Removes the selected state from the list-view item.
    /// </summary>
    public void Deselect()
    {
      mListView.VerifyListViewTarget();
      mItem.Deselect();
    }

    /// <summary>
    /// Selects the list-view item.
    /// </summary>
    public void Select()
    {
      mListView.VerifyListViewTarget();
      mItem.Select();
    }

    /// <summary>
    /// Opens and displays the list-view item context menu.
    /// </summary>
    public virtual void ShowContextMenu()
    {
      mListView.VerifyListViewTarget();
      mItem.ShowContextMenu();
    }

    /// <summary>
    /// Performs a right-click gesture on the list-view item.
    /// </summary>
    public virtual void PerformRightClick()
    {
      mListView.VerifyListViewTarget();
      mItem.PerformRightClick();
    }
  }
}
