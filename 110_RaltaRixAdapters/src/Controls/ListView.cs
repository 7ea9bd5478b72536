using RaltaRix.Adapters.Targets;
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Controls
{
  /// <summary>
  /// Represents an <see cref="RaltaRix.Adapters.Controls.ListView"/> in a manner similar to the native .NET Windows Forms <see cref="System.Windows.Forms.ListView"/>.
  /// </summary>
  [ToolboxBitmap(typeof(System.Windows.Forms.ListView))]
  [DesignerCategory("Code")]
  [ToolboxItem(false)]
  public class ListView : Control
  {
    /// <summary>
    /// Occurs when an item in the control is activated. (i.e. double-clicked with the default configuration).
    /// </summary>
    [ExpeditorPropertyDefinition("ItemActivate")]
    public event EventHandler ItemsActivated
    {
      add
      {
        // The delegate hooks OnItemsActivated on the target and dereferences ListViewTarget, which
        // is null unless the bound target implements IListViewTarget. The handler hooked here must
        // be the same one RegisterEvents and UnregisterEvents use for this key.
        AddEventHandler(ItemsActivatedEvent, value,
          delegate
          {
            ListViewTarget.ItemsActivated += OnItemsActivated;
          });
      }
      remove
      {
        RemoveEventHandler(ItemsActivatedEvent, value,
          delegate
          {
            ListViewTarget.ItemsActivated -= OnItemsActivated;
          });
      }
    }

    /// <summary>
    /// Occurs whenever a property of the <see cref="RaltaRix.Adapters.Controls.ListView"/> is changed or when one or more items in the list are added or removed.
    /// </summary>
    [ExpeditorPropertyDefinition("Updated")]
    public event EventHandler Updated
    {
      add
      {
        AddEventHandler(UpdatedEvent, value,
          delegate
          {
            ListViewTarget.Updated += OnUpdated;
          });
      }
      remove
      {
        RemoveEventHandler(UpdatedEvent, value,
          delegate
          {
            ListViewTarget.Updated -= OnUpdated;
          });
      }
    }

    /// <summary>
    /// Occurs when an item is clicked.
    /// </summary>
    [ExpeditorPropertyDefinition("ItemClick", ValueSource.EventArgs,
      "Item.Text", ValueSetTechnique.Method,
      "ClickItemByText")]
    public event ListViewItemEventHandler ItemClicked
    {
      add
      {
        // Each event key pairs with one target event and one On… handler. The same pairing appears
        // in RegisterEvents and UnregisterEvents and must match in all three places.
        AddEventHandler(ItemClickedEvent, value,
          delegate
          {
            ListViewTarget.ItemClicked += OnItemClicked;
          });
      }
      remove
      {
        RemoveEventHandler(ItemClickedEvent, value,
          delegate
          {
            ListViewTarget.ItemClicked -= OnItemClicked;
          });
      }
    }

    /// <summary>
    /// Occurs when an item is double-clicked.
    /// </summary>
    [ExpeditorPropertyDefinition("ItemDoubleClick",
      ValueSource.EventArgs, "Item.Text",
      ValueSetTechnique.Method, "DoubleClickItemByText")]
    public event ListViewItemEventHandler ItemDoubleClicked
    {
      add
      {
        AddEventHandler(ItemDoubleClickedEvent, value,
          delegate
          {
            ListViewTarget.ItemDoubleClicked += OnItemDoubleClicked;
          });
      }
      remove
      {
        RemoveEventHandler(ItemDoubleClickedEvent, value,
          delegate
          {
            ListViewTarget.ItemDoubleClicked -= OnItemDoubleClicked;
          });
      }
    }

    /// <summary>
    /// Occurs when an item has been selected.
    /// </summary>
    [ExpeditorPropertyDefinition("ItemSelect",
      ValueSource.EventArgs, "Item.Text",
      ValueSetTechnique.Method, "SelectItemByText")]
    public event ListViewItemEventHandler ItemSelected
    {
      add
      {
        AddEventHandler(ItemSelectedEvent, value,
          delegate
          {
            ListViewTarget.ItemSelected += OnItemSelected;
          });
      }
      remove
      {
        RemoveEventHandler(ItemSelectedEvent, value,
          delegate
          {
            ListViewTarget.ItemSelected -= OnItemSelected;
          });
      }
    }

    /// <summary>
    /// Contains the static event key for the <see cref="RaltaRix.Adapters.Controls.ListView.ItemsActivated"/> event.
    /// </summary>
    [EventName("ItemsActivated")]
    protected static readonly object ItemsActivatedEvent = new object();

    /// <summary>
    /// Contains the static event key for the <see cref="RaltaRix.Adapters.Controls.ListView.ItemClicked"/> event.
    /// </summary>
    [EventName("ItemClicked")]
    protected static readonly object ItemClickedEvent = new object();

    /// <summary>
    /// Contains the static event key for the <see cref="RaltaRix.Adapters.Controls.ListView.ItemDoubleClicked"/> event.
    /// </summary>
    [EventName("ItemDoubleClicked")]
    protected static readonly object ItemDoubleClickedEvent = new object();

    /// <summary>
    /// Contains the static event key for the <see cref="RaltaRix.Adapters.Controls.ListView.ItemSelected"/> event.
    /// </summary>
    [EventName("ItemSelected")]
    protected static readonly object ItemSelectedEvent = new object();

    /// <summary>
    /// Contains the static event key for the <see cref="RaltaRix.Adapters.Controls.ListView.Updated"/> event.
    /// </summary>
    [EventName("Updated")]
    protected static readonly object UpdatedEvent = new object();

    /// <summary>
    /// The separator is read when each ListViewItem is built. A change affects only items wrapped
    /// afterwards.
    /// </summary>
    private string mSeparator = ",";

    //
    // PUBLIC
    //
    /// <summary>
    /// Gets and sets the separator used to seprate columns of data in text lines.
    /// </summary>
    /// <value>A <see cref="System.String"/> representing the line text separator.</value>
    [Browsable(true)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public string Separator
    {
      get { return mSeparator; }
      // A null separator makes string.Join put nothing between the values.
      set { mSeparator = value; }
    }

    /// <summary>
    /// Gets the number of items contained in the list of the list view.
    /// </summary>
    /// <value>An <see cref="System.Int32"/> containing the number of items.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public int Count
    {
      // Each read fetches and wraps every item again, copying all its texts. In a loop this costs
      // as much as reading Items each time.
      get { return Items.Length; }
    }

    /// <summary>
    /// Gets the number of selected items contained in the list of the list view.
    /// </summary>
    /// <value>An <see cref="System.Int32"/> containing the number of currently selected items.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public int SelectedCount
    {
      // This likewise wraps every selected item on each read.
      get { return SelectedItems.Length; }
    }

    /// <summary>
    /// Gets the text of the selected list item.
    /// </summary>
    /// <value>A <see cref="System.String"/>.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public string SelectedText
    {
      get
      {
        // An empty string is returned when nothing is selected. With several selected items only
        // the first is used.
        string result = string.Empty;
        ListViewItem[] selectedItems = this.SelectedItems;

        if (selectedItems.Length > 0)
        {
          ListViewItem item = selectedItems[0];
          result = item.Text;
        }

        return result;
      }
    }

    /// <summary>
    /// Gets the current view mode of the list view.
    /// </summary>
    /// <value>A <see cref="System.Windows.Forms.View" /> constant indicating the mode in which to view list items.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public System.Windows.Forms.View View
    {
      get
      {
        IListViewTarget target = VerifyListViewTarget();
        return target.View;
      }
      set
      {
        IListViewTarget target = VerifyListViewTarget();
        target.View = value;

      }
    }

    /// <summary>
    /// Gets a <see cref="System.Data.DataTable"/> containing the list-view items.
    /// </summary>
    /// <value>A <see cref="System.Data.DataTable"/> object.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Recommended)]
    public DataTable DataTable
    {
      get
      {
        IListViewTarget target = VerifyListViewTarget();
        // Every read fetches columns and items again and builds a new table. The caller owns the
        // table and should dispose it. Changes made to the table never reach the list view.
        return CreateDataTable(target.Columns, target.Items);
      }
    }

    /// <summary>
    /// Gets an array of the columns in the list-view.
    /// </summary>
    /// <value>An array of <see cref="RaltaRix.Adapters.Controls.ListViewColumn"/> items.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public ListViewColumn[] Columns
    {
      get
      {
        IListViewTarget target = VerifyListViewTarget();
        return CreateColumnArray(target);
      }
    }

    /// <summary>
    /// Gets an array of the items contained in the list-view control.
    /// </summary>
    /// <value>An array of <see cref="RaltaRix.Adapters.Controls.ListViewItem"/> items.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Recommended)]
    public ListViewItem[] Items
    {
      get
      {
        IListViewTarget target = VerifyListViewTarget();
        return CreateItemArray(target);
      }
    }

    /// <summary>
    /// Gets a collection containing the currently selected items in the list-view control.
    /// </summary>
    /// <value>An array of <see cref="RaltaRix.Adapters.Controls.ListViewItem"/> items.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public ListViewItem[] SelectedItems
    {
      get
      {
        IListViewTarget target = VerifyListViewTarget();
        return CreateSelectedItemArray(target);
      }
    }

    //
    // PROTECTED
    //
    /// <summary>
    /// Gets the <see cref="RaltaRix.Adapters.Targets.IListViewTarget"/> contract methods and properties of this <see cref="RaltaRix.Adapters.Controls.ListView"/>.
    /// </summary>
    /// <value>A <see cref="RaltaRix.Adapters.Targets.IListViewTarget"/> object.</value>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    [MemberVisibility(MemberVisibilityLevel.NotRecommended)]
    protected virtual RaltaRix.Adapters.Targets.IListViewTarget ListViewTarget
    {
      // The "as" cast gives null when ControlTarget is absent or does not implement
      // IListViewTarget.
      get { return this.ControlTarget as IListViewTarget; }
    }

    /// <summary>
    /// Activates the currently selected items.
    /// </summary>
    /// <returns><b>true</b> if the items are successfully activated.</returns>
    [MemberVisibility(MemberVisibilityLevel.Recommended)]
    public bool ActivateSelectedItems()
    {
      IListViewTarget target = VerifyListViewTarget();
      return target.ActivateSelectedItems();
    }

    /// <summary>
    /// Gets a collection of string values representing each text cell, including sub-item text cells, for each row in the list-view.
    /// </summary>
    /// <returns>An <see cref="System.Collections.ICollection"/>.</returns>
    /// <remarks>Number of items in the returned collection represents the text rows in the list-view. Each string value contains the text of the cells as a comma-delimited string value.</remarks>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public System.Collections.ICollection GetFullTextList()
    {
      IListViewTarget target = VerifyListViewTarget();
      IListViewTargetItem[] items = target.Items;
      System.Collections.ArrayList result = new System.Collections.ArrayList(items.Length);
      foreach (IListViewTargetItem item in items)
      {
        result.Add(string.Join(",", item.SubItems));
      }
      return result;
    }

    /// <summary>
    /// Gets a collection of string values representing each column of text for each row in the list-view.
    /// </summary>
    /// <returns>A <see cref="System.Collections.ICollection"/>.</returns>
    /// <remarks>Each item in the collection constitutes an array of string values representing the text of each column of text for the corresponding row of text in the list-view.</remarks>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public System.Collections.ICollection GetTextList()
    {
      IListViewTarget target = VerifyListViewTarget();
      return target.GetTextList();
    }

    /// <summary>
    /// Gets the comma-delimited string of all the column values for the specified index of the collection of items.
    /// </summary>
    /// <param name="index">An <see cref="System.Int32"/> index indicating the row of the item in the list-view.</param>
    /// <param name="columns">An <see cref="System.Int32"/> value indicating the number of columns of text in the item.</param>
    /// <returns>A <see cref="System.String"/> containing the column text for the item at the specified position.</returns>
    /// <remarks>If the item's text contains commas, the results may not be reliable.</remarks>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public string GetItemFullText(int index, int columns)
    {
      // columns fixes the number of cells joined. A value below the item's sub-item count
      // truncates, for example 2 of {"12", "Client", "Appl"} gives "12,Client". A value above it
      // makes the copy loop throw IndexOutOfRangeException. A negative value throws
      // OverflowException when the array is allocated.
      string[] results = new string[columns];

      // Unlike FindItemByIndex, an out-of-range index throws here instead of returning null. Count
      // and FindItemByIndex each wrap every item, so the list is read twice.
      if ((index > -1) && (index < this.Count))
      {
        ListViewItem item = this.FindItemByIndex(index);
        string[] texts = item.SubItems;

        for (int iSubItem = 0; iSubItem < columns; iSubItem++)
        {
          results[iSubItem] = texts[iSubItem];
        }
      }
      else
      {
        throw new ArgumentOutOfRangeException("index", index, "Invalid index.");
      }

      // The cells are always joined with a comma, whatever Separator holds. Null cells join as
      // empty strings.
      return string.Join(",", results);
    }

    /// <summary>
    /// Gets the text of the specified column in the selected list item.
    /// </summary>
    /// <param name="column">The column of text to get of the selected item.</param>
    /// <returns>The text of the sub-item (secondary text of any col of a multi-col item.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public string GetSelectedSubItemText(int column)
    {
      ListViewItem[] selectedItems = this.SelectedItems;

      // An empty string results both when nothing is selected and when column is out of range, so
      // the two cases cannot be told apart.
      if (selectedItems.Length > 0)
        return selectedItems[0].GetSubItemText(column);

      return "";
    }

    /// <summary>
    /// Finds the list item that matches the provided expression or returns a null (<b>Nothing</b> 
    /// in Visual Basic) if the item is not found.
    /// </summary>
    /// <param name="expression">A <see cref="System.String">String</see> that contains the expression to match against.</param>
    /// <value>The <see cref="RaltaRix.Adapters.Controls.ListViewItem" /> that matches the expression or null if item not found.</value>
    /// <remarks>Using this method is SLOW. On a 1250 row list that has 8 Columns, it took 500 milliseconds to complete successfully.</remarks> 
    /// <example>The following example demonstrates how to find an item in a list view where you know one of the column text values.
    /// The below example finds an item where the 'Type' column contains the text 'Client' and the 'Class' column is something like '*Appl*'. In this case, the 'Test' column contains a numerical value with several dashes.
    /// 
    /// <code language="CSharp">ListViewTest target = ListViewTest.Find(_Program.Process);
    /// ListViewItem item = target.ListView.FindItem("Test = '12-34-567-8901' AND [Type] LIKE 'Client' AND [Class] LIKE '*Appl*'");
    /// </code>
    /// <code language="VB">Dim target As ListViewTest = ListViewTest.Find(_Program.Process)
    /// Dim item As ListViewItem = target.ListView.FindItem("Test = '12-34-567-8901' AND [Type] LIKE 'Client' AND [Class] LIKE '*Appl*'")</code>
    /// </example>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public ListViewItem FindItem(string expression)
    {
      IListViewTarget listView = VerifyListViewTarget();
      IListViewTargetItem[] targetItems = listView.Items;
      // Items.Length serves as the not-found marker. Any index at or past it yields null below.
      int foundIndex = targetItems.Length;
      // The expression uses DataTable filter syntax over the columns built by CreateDataTable:
      // "Index", "Text", then one per header. Headers with spaces or punctuation must be written
      // in brackets. A malformed expression or an unknown column name makes Select throw instead
      // of returning null.
      using (DataTable dt = CreateDataTable(listView.Columns, listView.Items))
      {
        // search on the data table for the
        // matching column text.
        DataRow[] rows = dt.Select(expression);

        if (rows.Length > 0)
        {
          // Only the first returned row is used when several match. Column 0 always holds the int
          // position, so this cast holds for tables from CreateDataTable.
          foundIndex = (int)rows[0].ItemArray[0];
        }
      }

      // do not return an item if it was not
      // found using FindItem.
      if (foundIndex >= targetItems.Length)
      {
        return null;
      }

      // The wrapper copies the item's texts now. Later changes in the list do not show in its
      // Text, SubItems or FullText.
      return new ListViewItem(this, targetItems[foundIndex]);
    }

    /// <summary>
    /// Finds the list item that matched the provided or returns a null (<b>Nothing</b> 
    /// in Visual Basic)if the item is not found at the given index.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32">int</see> index of the item to find.</param>
    /// <value>The <see cref="RaltaRix.Adapters.Controls.ListViewItem" /> that matches the expression or null if item not found.</value>
    /// <example>The following example demonstrates how to find an item in a list view by index number. The below example finds the second item in the list (zero-based index)
    /// 
    /// <code language="CSharp">ListViewTest target = ListViewTest.Find(_Program.Process);
    /// ListViewItem item = target.ListView.FindItemByIndex(2);
    /// </code>
    /// <code language="VB">Dim target As ListViewTest = ListViewTest.Find(_Program.Process)
    /// Dim item As ListViewItem = target.ListView.FindItemByIndex(2)</code>
    /// </example>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public ListViewItem FindItemByIndex(int index)
    {
      ListViewItem[] _Items = Items;
      // Negative and past-the-end indexes return null rather than throwing. All items are wrapped
      // first, so one lookup costs a full read.
      if (index <= -1 || index >= _Items.Length)
      {
        return null;
      }

      return _Items[index];
    }

    /// <summary>
    /// Finds the list item that matches the <paramref name="text">provided text</paramref> or returns 
    /// a null (<b>Nothing</b> in Visual Basic) if the item is not found.
    /// <para>Searches the primary text of each row in the list-control.</para>
    /// </summary>
    /// <param name="text">The <see cref="System.String">string</see> text to find.</param>
    /// <value>The <see cref="RaltaRix.Adapters.Controls.ListViewItem" /> that matches the expression or null if item not found.</value>
    /// <example>The following example demonstrates how to find an item in a list view where you know the primary text of the item you are looking for. The below example finds the first item in the list whose text is 'Client'.
    /// 
    /// <code language="CSharp">ListViewTest target = ListViewTest.Find(_Program.Process);
    /// ListViewItem item = target.ListView.FindItemByText("Client");
    /// </code>
    /// <code language="VB">Dim target As ListViewTest = ListViewTest.Find(_Program.Process)
    /// Dim item As ListViewItem = target.ListView.FindItemByText("Client")</code>
    /// </example>
    public ListViewItem FindItemByText(string text)
    {
      IListViewTarget listView = VerifyListViewTarget();
      IListViewTargetItem[] targetItems = listView.Items;
      int foundIndex = targetItems.Length;
      // Only the "Text" column is searched, that is the primary text. Sub-item text is never
      // matched. The filter uses "=", not LIKE, so * and % in text are literal. Single quotes are
      // doubled for the filter literal: O'Brien becomes 'O''Brien'. A null text throws
      // NullReferenceException from Replace. With the DataTable's default CaseSensitive of false,
      // "Client" also matches "client".
      using (DataTable dt = CreateDataTable(listView.Columns, listView.Items))
      {
        // only search on the data table
        // for the matching text if there
        // is at least one column of text
        // in the list-view.
        if (dt.Columns.Count > 1)
        {
          // construct an expression to
          // locate the matching text.
          string expression = string.Format("{0} = '{1}'", dt.Columns[1].ColumnName, text.Replace("'", "''"));

          // search on the data table for the
          // matching column text.
          DataRow[] rows = dt.Select(expression);

          if (rows.Length > 0)
          {
            // Only the first match is used. When several rows share a primary text, the others
            // must be reached through FindItem or FindItemByIndex.
            foundIndex = (int)rows[0].ItemArray[0];
          }
        }
      }

      // do not return an item if it was not
      // found using FindItem.
      if (foundIndex >= targetItems.Length)
      {
        return null;
      }

      return new ListViewItem(this, targetItems[foundIndex]);
    }

    /// <summary>
    /// Clicks the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItem(System.String)" /> method.
    /// </summary>
    /// <param name="expression">A <see cref="System.String">string</see> representation of the expression 
    /// used to find the item. This parameter is required.</param>
    /// <returns><b>True</b> if the item was clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Recommended)]
    public bool ClickItem(string expression)
    {
      bool result = false;
      ListViewItem item = FindItem(expression);
      if (item != null)
      {
        // True means the item was found and PerformClick returned without throwing. It does not
        // report how the application reacted.
        item.PerformClick();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Clicks the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByIndex(System.Int32)" /> method.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32">int</see> index representation of the item to locate.
    /// This parameter is required.</param>
    /// <returns><b>True</b> if the item was clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool ClickItemByIndex(int index)
    {
      bool result = false;
      ListViewItem item = FindItemByIndex(index);
      if (item != null)
      {
        item.PerformClick();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Clicks the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByText(System.String)" /> method.
    /// </summary>
    /// <param name="text">The <see cref="System.String">string</see> text representation of the item to locate.
    /// This parameter is required.</param>
    /// <returns><b>True</b> if the item was clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool ClickItemByText(string text)
    {
      bool result = false;
      ListViewItem item = FindItemByText(text);
      if (item != null)
      {
        item.PerformClick();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Double-clicks the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItem(System.String)" /> method.
    /// </summary>
    /// <param name="expression">A <see cref="System.String">string</see> representation of the expression 
    /// used to find the item. This parameter is required.</param>
    /// <returns><b>True</b> if the item was double-clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Recommended)]
    public bool DoubleClickItem(string expression)
    {
      bool result = false;
      ListViewItem item = FindItem(expression);
      if (item != null)
      {
        item.PerformDoubleClick();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Double-clicks the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByIndex(System.Int32)" /> method.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32">int</see> index representation of the item to locate.
    /// This parameter is required.</param>
    /// <returns><b>True</b> if the item was double-clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool DoubleClickItemByIndex(int index)
    {
      bool result = false;
      ListViewItem item = FindItemByIndex(index);
      if (item != null)
      {
        item.PerformDoubleClick();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Double-clicks the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByText(System.String)" /> method.
    /// </summary>
    /// <param name="text">The <see cref="System.String">string</see> text representation of the item to locate.
    /// This parameter is required.</param>
    /// <returns><b>True</b> if the item was double-clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool DoubleClickItemByText(string text)
    {
      bool result = false;
      ListViewItem item = FindItemByText(text);
      if (item != null)
      {
        item.PerformDoubleClick();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Selects the item found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItem(System.String)" /> method.
    /// </summary>
    /// <param name="expression">A <see cref="System.String">string</see> representation of the expression 
    /// used to find the item. This parameter is required.</param>
    /// <returns><b>True</b> if the item was selected successfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Recommended)]
    public bool SelectItem(string expression)
    {
      bool result = false;
      ListViewItem item = FindItem(expression);
      if (item != null)
      {
        item.Select();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Selects the item found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByIndex(System.Int32)" /> method.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32">int</see> index representation of the item to locate.
    /// This parameter is required.</param>
    /// <returns><b>True</b> if the item was selected successfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool SelectItemByIndex(int index)
    {
      bool result = false;
      ListViewItem item = FindItemByIndex(index);
      if (item != null)
      {
        item.Select();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Selects the item found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByText(System.String)" /> method.
    /// </summary>
    /// <param name="text">The <see cref="System.String">string</see> text representation of the item to locate.
    /// This parameter is required.</param>
    /// <returns><b>True</b> if the item was selected successfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool SelectItemByText(string text)
    {
      bool result = false;
      ListViewItem item = FindItemByText(text);
      if (item != null)
      {
        item.Select();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Deselects the item found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItem(System.String)" /> method.
    /// </summary>
    /// <param name="expression">A <see cref="System.String">string</see> representation of the expression 
    /// used to find the item. This parameter is required.</param>
    /// <returns><b>True</b> if the item was deselected successfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Recommended)]
    public bool DeselectItem(string expression)
    {
      bool result = false;
      ListViewItem item = FindItem(expression);
      if (item != null)
      {
        item.Deselect();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Deselects the item found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByIndex(System.Int32)" /> method.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32">int</see> index representation of the item to locate.
    /// This parameter is required.</param>
    /// <returns><b>True</b> if the item was deselected successfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool DeselectItemByIndex(int index)
    {
      bool result = false;
      ListViewItem item = FindItemByIndex(index);
      if (item != null)
      {
        item.Deselect();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Deselects the item found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByText(System.String)" /> method.
    /// </summary>
    /// <param name="text">The <see cref="System.String">string</see> text representation of the item to locate.
    /// This parameter is required.</param>
    /// <returns><b>True</b> if the item was deselected successfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool DeselectItemByText(string text)
    {
      bool result = false;
      ListViewItem item = FindItemByText(text);
      if (item != null)
      {
        item.Deselect();
        result = true;
      }

      return result;
    }

    /// <summary>
    /// Clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItem(System.String)" /> method.
    /// </summary>
    /// <param name="expression">A <see cref="System.String">string</see> representation of the expression 
    /// used to find the item. This parameter is required.</param>
    /// <param name="columnIndex">A <see cref="System.Int32">int</see> value depicting the zero-based index 
    /// of the column of the list item to click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool ClickSubItem(string expression, int columnIndex)
    {
      bool result = false;
      ListViewItem item = FindItem(expression);
      if (item != null)
      {
        // False covers both a missing item and a columnIndex outside the item's sub-item range.
        // columnIndex counts sub-items from 0.
        result = item.PerformSubItemClick(columnIndex);
      }

      return result;
    }

    /// <summary>
    /// Clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByIndex(System.Int32)" /> method.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32">int</see> index representation of the item to locate.
    /// This parameter is required.</param>
    /// <param name="columnIndex">A <see cref="System.Int32">int</see> value depicting the zero-based index 
    /// of the column of the list item to click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool ClickSubItemByIndex(int index, int columnIndex)
    {
      bool result = false;
      ListViewItem item = FindItemByIndex(index);
      if (item != null)
      {
        result = item.PerformSubItemClick(columnIndex);
      }

      return result;
    }

    /// <summary>
    /// Clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByText(System.String)" /> method.
    /// </summary>
    /// <param name="text">The <see cref="System.String">string</see> text representation of the item to locate.
    /// This parameter is required.</param>
    /// <param name="columnIndex">A <see cref="System.Int32">int</see> value depicting the zero-based index 
    /// of the column of the list item to click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool ClickSubItemByText(string text, int columnIndex)
    {
      bool result = false;
      ListViewItem item = FindItemByText(text);
      if (item != null)
      {
        result = item.PerformSubItemClick(columnIndex);
      }

      return result;
    }

    /// <summary>
    /// Double-clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItem(System.String)" /> method.
    /// </summary>
    /// <param name="expression">A <see cref="System.String">string</see> representation of the expression 
    /// used to find the item. This parameter is required.</param>
    /// <param name="columnIndex">A <see cref="System.Int32">int</see> value depicting the zero-based index 
    /// of the column of the list item to double-click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was double-clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool DoubleClickSubItem(string expression, int columnIndex)
    {
      bool result = false;
      ListViewItem item = FindItem(expression);
      if (item != null)
      {
        result = item.PerformSubItemDoubleClick(columnIndex);
      }

      return result;
    }

    /// <summary>
    /// Double-clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByIndex(System.Int32)" /> method.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32">int</see> index representation of the item to locate.
    /// This parameter is required.</param>
    /// <param name="columnIndex">A <see cref="System.Int32">int</see> value depicting the zero-based index 
    /// of the column of the list item to double-click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was double-clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool DoubleClickSubItemByIndex(int index, int columnIndex)
    {
      bool result = false;
      ListViewItem item = FindItemByIndex(index);
      if (item != null)
      {
        result = item.PerformSubItemDoubleClick(columnIndex);
      }

      return result;
    }

    /// <summary>
    /// Double-clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByText(System.String)" /> method.
    /// </summary>
    /// <param name="text">The <see cref="System.String">string</see> text representation of the item to locate.
    /// This parameter is required.</param>
    /// <param name="columnIndex">A <see cref="System.Int32">int</see> value depicting the zero-based index 
    /// of the column of the list item to double-click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was double-clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool DoubleClickSubItemByText(string text, int columnIndex)
    {
      bool result = false;
      ListViewItem item = FindItemByText(text);
      if (item != null)
      {
        result = item.PerformSubItemDoubleClick(columnIndex);
      }

      return result;
    }

    /// <summary>
    /// Clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItem(System.String)" /> method.
    /// </summary>
    /// <param name="expression">A <see cref="System.String">string</see> representation of the expression 
    /// used to find the item. This parameter is required.</param>
    /// <param name="column">A <see cref="System.String">string</see> value depicting the text 
    /// of the column of the list item to click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Recommended)]
    public bool ClickSubItem(string expression, string column)
    {
      bool result = false;

      // locate the column index for
      // the provided text.
      int columnIndex = GetColumnIndexByText(column);

      // perform click only when a matching
      // column is found.
      if (columnIndex > -1)
      {
        // The column is resolved before the item search, so an unknown header returns false
        // without building the item table. The resolved Index is then checked against the item's
        // sub-item count by PerformSubItemClick.
        ListViewItem item = FindItem(expression);
        if (item != null)
        {
          result = item.PerformSubItemClick(columnIndex);
        }
      }

      return result;
    }

    /// <summary>
    /// Clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByIndex(System.Int32)" /> method.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32">int</see> index representation of the item to locate.
    /// This parameter is required.</param>
    /// <param name="column">A <see cref="System.String">string</see> value depicting the text 
    /// of the column of the list item to click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool ClickSubItemByIndex(int index, string column)
    {
      bool result = false;

      // locate the column index for
      // the provided text.
      int columnIndex = GetColumnIndexByText(column);

      // perform click only when a matching
      // column is found.
      if (columnIndex > -1)
      {
        ListViewItem item = FindItemByIndex(index);
        if (item != null)
        {
          result = item.PerformSubItemClick(columnIndex);
        }
      }

      return result;
    }

    /// <summary>
    /// Clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByText(System.String)" /> method.
    /// </summary>
    /// <param name="text">The <see cref="System.String">string</see> text representation of the item to locate.
    /// This parameter is required.</param>
    /// <param name="column">A <see cref="System.String">string</see> value depicting the text 
    /// of the column of the list item to click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool ClickSubItemByText(string text, string column)
    {
      bool result = false;

      // locate the column index for
      // the provided text.
      int columnIndex = GetColumnIndexByText(column);

      // perform click only when a matching
      // column is found.
      if (columnIndex > -1)
      {
        ListViewItem item = FindItemByText(text);
        if (item != null)
        {
          result = item.PerformSubItemClick(columnIndex);
        }
      }

      return result;
    }

    /// <summary>
    /// Double-clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItem(System.String)" /> method.
    /// </summary>
    /// <param name="expression">A <see cref="System.String">string</see> representation of the expression 
    /// used to find the item. This parameter is required.</param>
    /// <param name="column">A <see cref="System.String">string</see> value depicting the text 
    /// of the column of the list item to double-click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was double-clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Recommended)]
    public bool DoubleClickSubItem(string expression, string column)
    {
      bool result = false;

      // locate the column index for
      // the provided text.
      int columnIndex = GetColumnIndexByText(column);

      // perform double-click only when a 
      // matching column is found.
      if (columnIndex > -1)
      {
        ListViewItem item = FindItem(expression);
        if (item != null)
        {
          result = item.PerformSubItemDoubleClick(columnIndex);
        }
      }

      return result;
    }

    /// <summary>
    /// Double-clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByIndex(System.Int32)" /> method.
    /// </summary>
    /// <param name="index">The <see cref="System.Int32">int</see> index representation of the item to locate.
    /// This parameter is required.</param>
    /// <param name="column">A <see cref="System.String">string</see> value depicting the text 
    /// of the column of the list item to double-click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was double-clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool DoubleClickSubItemByIndex(int index, string column)
    {
      bool result = false;

      // locate the column index for
      // the provided text.
      int columnIndex = GetColumnIndexByText(column);

      // perform double-click only when a 
      // matching column is found.
      if (columnIndex > -1)
      {
        ListViewItem item = FindItemByIndex(index);
        if (item != null)
        {
          result = item.PerformSubItemDoubleClick(columnIndex);
        }
      }

      return result;
    }

    /// <summary>
    /// Double-clicks the sub item of the list item that was found using the <see cref="RaltaRix.Adapters.Controls.ListView.FindItemByText(System.String)" /> method.
    /// </summary>
    /// <param name="text">The <see cref="System.String">string</see> text representation of the item to locate.
    /// This parameter is required.</param>
    /// <param name="column">A <see cref="System.String">string</see> value depicting the text 
    /// of the column of the list item to double-click. This parameter is required.</param>
    /// <returns><b>True</b> if the item was double-clicked succussfully; otherwise <b>false</b>.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public bool DoubleClickSubItemByText(string text, string column)
    {
      bool result = false;

      // locate the column index for
      // the provided text.
      int columnIndex = GetColumnIndexByText(column);

      // perform double-click only when a 
      // matching column is found.
      if (columnIndex > -1)
      {
        ListViewItem item = FindItemByText(text);
        if (item != null)
        {
          result = item.PerformSubItemDoubleClick(columnIndex);
        }
      }

      return result;
    }

    //
    // PROTECTED
    //
    /// <summary>
    /// Gets the <see cref="System.Type"/> that identifies the type of targets this control can bind to.  This method is used
    /// to support design-time features.
    /// </summary>
    /// <returns>The <b>Type</b> of target this control can bind to.</returns>
    protected override Type GetAllowedTargetType()
    {
      // This must match the IListViewTarget casts in ListViewTarget and VerifyListViewTarget.
      return typeof(IListViewTarget);
    }

    /// <summary>
    /// Create an array of columns contained in the list-view.
    /// </summary>
    /// <param name="verifiedTarget">The verified <see cref="RaltaRix.Adapters.Targets.IListViewTarget"/> 
    /// instance to represent a collection of list-view columns</param>
    /// <returns>An array of <see cref="RaltaRix.Adapters.Controls.ListViewColumn"/>.</returns>
    protected virtual ListViewColumn[] CreateColumnArray(IListViewTarget verifiedTarget)
    {
      IListViewTargetColumn[] columns = verifiedTarget.Columns;

      ListViewColumn[] result = new ListViewColumn[columns.Length];

      // loop through each column and
      // create a column representation.
      for (int colIndex = 0; colIndex < columns.Length; colIndex++)
      {
        // create a list-view column object
        // using the current column.
        result[colIndex] = new ListViewColumn(this, columns[colIndex]);
      }

      return result;
    }

    /// <summary>
    /// Create an array of items contained in the list-view.
    /// </summary>
    /// <param name="verifiedTarget">The verified <see cref="RaltaRix.Adapters.Targets.IListViewTarget"/> 
    /// instance to represent a collection of list-view items</param>
    /// <returns>An array of <see cref="RaltaRix.Adapters.Controls.ListViewItem"/>.</returns>
    protected virtual ListViewItem[] CreateItemArray(IListViewTarget verifiedTarget)
    {
      IListViewTargetItem[] items = verifiedTarget.Items;

      // Each wrapper copies its item's texts on construction, so the array is a snapshot of the
      // list at this call.
      ListViewItem[] result = new ListViewItem[items.Length];

      // loop through each item in the list
      // and create a list-view item representation
      // of the value.
      for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
      {
        // create a list-view item object
        // using the current item.
        result[itemIndex] = new ListViewItem(this, items[itemIndex]);
      }

      return result;
    }

    /// <summary>
    /// Create an array of selected items contained in the list-view.
    /// </summary>
    /// <param name="verifiedTarget">The verified <see cref="RaltaRix.Adapters.Targets.IListViewTarget"/> 
    /// instance to represent a collection of selected list-view items</param>
    /// <returns>An array of <see cref="RaltaRix.Adapters.Controls.ListViewItem"/>.</returns>
    protected virtual ListViewItem[] CreateSelectedItemArray(IListViewTarget verifiedTarget)
    {
      IListViewTargetItem[] selectedItems = verifiedTarget.SelectedItems;

      // The selection is fetched once. Items selected or deselected later are not reflected in
      // this array.
      ListViewItem[] result = new ListViewItem[selectedItems.Length];

      // loop through each item in the list
      // and create a list-view item 
      // representation of the value.
      for (int itemIndex = 0; itemIndex < selectedItems.Length; itemIndex++)
      {
        // create a list-view item object
        // using the current item.
        result[itemIndex] = new ListViewItem(this, selectedItems[itemIndex]);
      }

      return result;
    }

    /// <summary>
    /// Create an instance of a <see cref="System.Data.DataTable"/> from the items in the list-view.
    /// </summary>
    /// <param name="columns">A collection of columns.</param>
    /// <param name="items">A collection of items.</param>
    /// <returns>A <see cref="System.Data.DataTable"/> containing
    /// the text of the items in the <see cref="RaltaRix.Adapters.Controls.ListView"/>.</returns>
    protected virtual DataTable CreateDataTable(IListViewTargetColumn[] columns, IListViewTargetItem[] items)
    {
      // constuct a new data-table to
      // hold the list-view items.
      DataTable dt = new DataTable(Name);

      // always add a 0-based index column as the
      // first column of the data-table.
      dt.Columns.Add("Index", typeof(int));
      // The first two columns are always "Index" (the item's position, an int) and "Text" (the
      // primary text). List-view column n therefore lands in table column n + 2. FindItem and
      // FindItemByText rely on column 0 holding the position and column 1 holding the primary
      // text.
      dt.Columns.Add("Text", typeof(string));

      // add a column for each list-view
      // table column.
      foreach (IListViewTargetColumn col in columns)
      {
        // Need a way to handle empty/duplicate columns - add index to column
        if (dt.Columns.Contains(col.Text))
        {
          // A header that already names a table column gets its column index appended. This
          // includes the fixed "Index" and "Text" columns. For example, a second "Name" header at
          // index 3 becomes "Name3", and a header "Text" at index 0 becomes "Text0". Filters must
          // use the suffixed name. If the suffixed name is also taken, DataColumnCollection.Add
          // throws DuplicateNameException.
          dt.Columns.Add(string.Format("{0}{1}", col.Text, col.Index));
        }
        else
        {
          // A column added by name alone holds strings. An empty header gets a default name such
          // as "Column1" from DataColumnCollection.Add, so a filter cannot refer to it by its
          // header text.
          dt.Columns.Add(col.Text);
        }
      }

      // only add rows when there is at least
      // one item in the list-view control.
      if (items.Length > 0)
      {
        // add a row for each item in the
        // list-view.
        for (int itemIndex = 0; itemIndex < items.Length; itemIndex++)
        {
          // get the list-view text for the
          // current row.
          string[] rowText = items[itemIndex].SubItems;

          // create an array of object for
          // each row in the table.
          object[] rowItems = new object[columns.Length + 2];
          // Column 0 stores the position in the items array. FindItem and FindItemByText cast it
          // back to int to pick the target item, so it must stay an int and stay first.
          rowItems[0] = itemIndex;
          rowItems[1] = items[itemIndex].Text;

          // add a row value for each column that was
          // defined in the list-view.  Set the value
          // to the list-view text when that text exists
          // for the given array index.
          for (int colIndex = 0; colIndex < columns.Length; colIndex++)
          {
            // set the value of the data-table to
            // the list-view text when it exists.
            if (rowText.Length > colIndex)
            {
              // Sub-item text is matched to a column by its position in the columns array, not by
              // the column's Index property. Sub-items beyond the column count are dropped.
              rowItems[colIndex + 2] = rowText[colIndex];
            }
            // use a null value when the current
            // data-table cells does not exist using
            // the list-view column index.
            else
            {
              // A missing cell is stored as DBNull, so a filter sees it as null rather than an
              // empty string. "[Type] = ''" does not match it, but "[Type] IS NULL" does.
              rowItems[colIndex + 2] = null;
            }
          }

          // The row array is columns.Length + 2 wide: the two fixed columns plus one per list-view
          // column. That always equals the table's column count, which Rows.Add requires as a
          // maximum.
          dt.Rows.Add(rowItems);
        }
      }

      // return the data-table for use.
      return dt;
    }

    /// <summary>
    /// Gets the index of the column found using the specified text value.
    /// </summary>
    /// <param name="text">The text of the column to find.</param>
    /// <returns>An <see cref="System.Int32">int</see> value indicating the zero-based index 
    /// of the matching column.</returns>
    [MemberVisibility(MemberVisibilityLevel.Optional)]
    public int GetColumnIndexByText(string text)
    {
      // no need to even check when the text is null.
      if (text == null)
      {
        return -1;
      }

      // attempt to verify the list-view
      // target class.
      IListViewTarget lv = VerifyListViewTarget();

      // loop through all of the columns in
      // the verified target and see if the text
      // matches the value provided by the caller.
      foreach (IListViewTargetColumn col in lv.Columns)
      {
        // ignore case for the text match because
        // column headers that contain letter case
        // may change depending on user preference.
        if (text.Equals(col.Text, StringComparison.CurrentCultureIgnoreCase))
        {
          // The result is the column's Index property, not its position in Columns, and the first
          // matching header wins. The comparison uses the current culture, ignoring case.
          return col.Index;
        }
      }

      // -1 also covers a list view with no columns. The string-column methods treat any value
      // below 0 as not found.
      return -1;
    }

    /// <summary>
    /// Causes this control to verify and return its bound list-view target.
    /// </summary>
    /// <returns>A verified <see cref="IListViewTarget"/> target instance.</returns>
    [MemberVisibility(MemberVisibilityLevel.NotRecommended)]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public virtual IListViewTarget VerifyListViewTarget()
    {
      // The result is null when VerifyTarget returns something that is not an IListViewTarget.
      // Every caller in this class dereferences it directly.
      return this.VerifyTarget() as IListViewTarget;
    }

    /// <summary>
    /// Registers event handling with an underlying binding target object.
    /// </summary>
    protected override void RegisterEvents()
    {
      // First register events from the base class
      base.RegisterEvents();

      // Only events that already have subscribers in Events are hooked, so rebinding to a target
      // restores exactly the subscriptions made through the add accessors. Events of the base
      // class are hooked first.
      EventHandlerList events = this.Events;

      // Wire up all our event handlers
      if (events[ItemsActivatedEvent] != null)
      {
        ListViewTarget.ItemsActivated += OnItemsActivated;
      }

      if (events[ItemClickedEvent] != null)
      {
        ListViewTarget.ItemClicked += OnItemClicked;
      }

      if (events[ItemDoubleClickedEvent] != null)
      {
        ListViewTarget.ItemDoubleClicked += OnItemDoubleClicked;
      }

      if (events[ItemSelectedEvent] != null)
      {
        ListViewTarget.ItemSelected += OnItemSelected;
      }

      if (events[UpdatedEvent] != null)
      {
        ListViewTarget.Updated += OnUpdated;
      }
    }

    /// <summary>
    /// Unregisters event handling for an underlying binding target object.
    /// </summary>
    protected override void UnregisterEvents()
    {
      // First unregister events on the base
      base.UnregisterEvents();

      // This uses the same Events tests as RegisterEvents. Changing one without the other leaves
      // target subscriptions behind or unhooks ones never made.
      EventHandlerList events = this.Events;

      // Unwire all our event handlers
      if (events[ItemsActivatedEvent] != null)
      {
        ListViewTarget.ItemsActivated -= OnItemsActivated;
      }

      if (events[ItemClickedEvent] != null)
      {
        ListViewTarget.ItemClicked -= OnItemClicked;
      }

      if (events[ItemDoubleClickedEvent] != null)
      {
        ListViewTarget.ItemDoubleClicked -= OnItemDoubleClicked;
      }

      if (events[ItemSelectedEvent] != null)
      {
        ListViewTarget.ItemSelected -= OnItemSelected;
      }

      if (events[UpdatedEvent] != null)
      {
        ListViewTarget.Updated -= OnUpdated;
      }
    }

    /// <summary>
    /// A pass-through event handler for recieving the <see cref="RaltaRix.Adapters.Targets.IListViewTarget.ItemsActivated"/> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">The event data.</param>
    protected virtual void OnItemsActivated(object sender, EventArgs args)
    {
      // Events carrying no item data pass the target's args through unchanged.
      FireEventAsynchronously(ItemsActivatedEvent, args);
    }

    /// <summary>
    /// A pass-through event handler for recieving the <see cref="RaltaRix.Adapters.Targets.IListViewTarget.ItemClicked"/> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">The event data.</param>
    protected virtual void OnItemClicked(object sender, ListViewTargetEventArgs args)
    {
      // The target item is wrapped when the event arrives. Handlers see its texts as they were
      // then, while Selected still reads the live item.
      FireEventAsynchronously(ItemClickedEvent, new ListViewItemEventArgs(new ListViewItem(this, args.Item)));
    }

    /// <summary>
    /// A pass-through event handler for recieving the <see cref="RaltaRix.Adapters.Targets.IListViewTarget.ItemDoubleClicked"/> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">The event data.</param>
    protected virtual void OnItemDoubleClicked(object sender, ListViewTargetEventArgs args)
    {
      FireEventAsynchronously(ItemDoubleClickedEvent, new ListViewItemEventArgs(new ListViewItem(this, args.Item)));
    }

    /// <summary>
    /// A pass-through event handler for recieving the <see cref="RaltaRix.Adapters.Targets.IListViewTarget.ItemSelected"/> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">The event data.</param>
    protected virtual void OnItemSelected(object sender, ListViewTargetEventArgs args)
    {
      FireEventAsynchronously(ItemSelectedEvent, new ListViewItemEventArgs(new ListViewItem(this, args.Item)));
    }

    /// <summary>
    /// A pass-through event handler for recieving the <see cref="RaltaRix.Adapters.Targets.IListViewTarget.Updated"/> event.
    /// </summary>
    /// <param name="sender">The source of the event.</param>
    /// <param name="args">The event data.</param>
    protected virtual void OnUpdated(object sender, EventArgs args)
    {
      FireEventAsynchronously(UpdatedEvent, args);
    }
  }
}
