using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using RaltaRix.Virtual.Interfaces;
using Torrovio.Interop;
using Torrovio.Remoting;

namespace RaltaRix.Translators.DotNet.Infragistics
{
  using TraceLevel = Torrovio.Interop.TraceLevel;
  /// <summary>
  /// Handles <see cref="Infragistics.Win.UltraWinListView.UltraListView"/> controls.
  /// </summary>
  public partial class UltraListViewTranslator : DotNet.WindowsForms.BaseControlTranslator, IVirtualListView, IVirtualControl
  {
    private const string LOG_MESSAGE = nameof(UltraListViewTranslator) + ".{0}: Failed to get {1}";
    private const string ULTRA_LISTVIEW_TYPE = "Infragistics.Win.UltraWinListView.UltraListView";

    /// <summary>
    /// Initializes a new instance of the <see cref="UltraListViewTranslator"/> class.
    /// </summary>
    /// <param name="virtualBroker">The virtual broker.</param>
    /// <param name="invokeManagementService">The remoting service proxy to get an instance of <see cref="IInvokeManagementService"/>.</param>
    [SuppressMessage("Reliability", "CA2000:Dispose objects before losing scope", Justification = "We dispose of the underlying objects in the XXXXXXXXXXXX.")]
    [SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope")]
    public UltraListViewTranslator(RaltaRix.Translators.DotNet.Virtual.CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService) : base(virtualBroker, invokeManagementService)
    {}

    #region IVirtualListView members

    /// <summary>Occurs when [item clicked].</summary>
		public event VirtualListViewEventDelegate ItemClicked;

    /// <summary>Occurs when [item double clicked].</summary>
		public event VirtualListViewEventDelegate ItemDoubleClicked;

    /// <summary>Occurs when [items activated].</summary>
		public event VirtualEventDelegate ItemsActivated;

    /// <summary>Occurs when [item selected].</summary>
		public event VirtualListViewEventDelegate ItemSelected;

    /// <summary>Occurs when [list contents changed].</summary>
		public event VirtualEventDelegate ListContentsChanged;

    #endregion

    /// <summary>
    /// Determines whether the specified object can be supported by this translator.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <returns>
    ///   <c>True</c> if the translator understands this object; <c>False</c> otherwise.
    /// </returns>
    public override bool Supports(object o)
    {
      if (o == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, $"{nameof(UltraListViewTranslator)}.Supports: o is null");
        return false;
      }
			Type objType = o.GetType();
      if (global::Translators.DotNet.Common.Utilities.IsSubclassOf(objType, ULTRA_LISTVIEW_TYPE))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Verbose, $"{nameof(UltraListViewTranslator)}.Supports: {objType} in {objType.Module.Name}");
        return true;
      }
      return false;
    }
    
    /// <summary>
    /// Gets the name of the virtual interface type used for the
    /// <see cref="RaltaRix.Virtual.Interfaces.IVirtual"/> parameter to the
    /// <see cref="RaltaRix.Virtual.Interfaces.IVirtual.Setup"/> call. This
    /// is normally a type that defines all the custom events and methods
    /// used by this translator. If only one parameter type is to handled
    /// by this translator then this method normally returns the assembly
    /// qualified type name of the type of the first method parameter
    /// (<c>o</c>). This type can normally be retrieved using the reflection
    /// API's.
    /// </summary>
    /// <param name="o">The object to get the assembly qualified
    /// <see cref="RaltaRix.Virtual.Interfaces.IVirtual"/> interface name
    /// for.</param>
    /// <returns>
    /// The assembly qualified name of the clone adapter to expose to the
    /// Torrovio model.
    /// </returns>
    public override string VirtualInterfaceTypeName(object o)
    {
			if (Supports(o))
      {
        return "RaltaRix.Virtual.Interfaces.IVirtualListView,RaltaRix.Virtual.Interfaces";
      }
			return string.Empty;
    }
    
    /// <summary>
    /// Gets the name of the type that implements the virtual interface.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <returns>The name of the type with <paramref name="o"/> is the
    /// instance of the type.</returns>
    public override string TargetTypeName(object o)
    {
			if (Supports(o))
      {
				return
          "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualListView, RaltaRix.Adapters.Virtual";
			}
			return string.Empty;
    }

    /// <summary>
    /// Activates the selected items.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <returns></returns>
    public bool ActivateSelectedItems(ref ObjectUri o)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(ActivateSelectedItems));
      object[] eventArgs = { EventArgs.Empty };
      if (!global::Translators.DotNet.Common.Utilities.InvokeMethod(ultraListView, eventArgs, "OnItemActivated", out _, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(ActivateSelectedItems), "'OnItemActivated'");
        return false;
      }
      return true;
    }

    /// <summary>
    /// Clicks the item.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    public void ClickItem(ref ObjectUri o, int index)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(ClickItem));
      object items = GetItems(ultraListView);
      object item = GetItem(items, index);

      var clickEventArgs = ultraListView.GetType().GetEvent("ItemDoubleClick").EventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType;
      object args = Activator.CreateInstance(clickEventArgs, item);
      object[] actions = { args };
      if (!global::Translators.DotNet.Common.Utilities.InvokeMethod(ultraListView, actions, "OnClick", out _, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(ClickItem), "'OnClick'");
        return;
      }
    }

    /// <summary>
    /// Clicks a sub item (column 0 is the item itself): the UltraListView raises its click for the item the sub item belongs to.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    /// <param name="columnIndex">The column of the sub item.</param>
    public void ClickSubItem(ref ObjectUri o, int index, int columnIndex)
    {
      if (columnIndex < 0 || columnIndex > GetSubItemText(ref o, index).Length)
      {
        throw new ArgumentOutOfRangeException(nameof(columnIndex));
      }
      ClickItem(ref o, index);
    }

    /// <summary>
    /// Double clicks the item.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    public void DoubleClickItem(ref ObjectUri o, int index)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(DoubleClickItem));
      object items = GetItems(ultraListView);
      object item = GetItem(items, index);

      var clickEventArgs = ultraListView.GetType().GetEvent("ItemDoubleClick").EventHandlerType.GetMethod("Invoke").GetParameters()[1].ParameterType;
      object args = Activator.CreateInstance(clickEventArgs, item);
      object[] actions = { args };
      if (!global::Translators.DotNet.Common.Utilities.InvokeMethod(ultraListView, actions, "OnItemDoubleClick", out _, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(DoubleClickItem), "'OnItemDoubleClick'");
      }
    }

    /// <summary>
    /// Ensures the item is visible.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    public void EnsureVisible(ref ObjectUri o, int index)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(EnsureVisible));
      object items = GetItems(ultraListView);
      object item = GetItem(items, index);

      if (!global::Translators.DotNet.Common.Utilities.SetProperty(item, true, null, "Visible"))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(EnsureVisible), "'Visible'");
      }

      if (!global::Translators.DotNet.Common.Utilities.InvokeOverloadedMethod(item, null, "BringIntoView", Type.EmptyTypes, out _))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(EnsureVisible), "'BringIntoView'");
      }
    }

    /// <summary>
    /// Gets the columns.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <returns>An array of items conatining column text.</returns>
    public string[] GetColumns(ref ObjectUri o)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(GetColumns));
      List<string> columns = new List<string>();
      if (global::Translators.DotNet.Common.Utilities.GetProperty(ultraListView, null, "SubItemColumns", out var subitemsColumns, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) && subitemsColumns != null
        && global::Translators.DotNet.Common.Utilities.GetProperty(subitemsColumns, null, "All", out var items, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) && items != null)
      {
        object[] itemsArray = ((object[])items);

        foreach (object c in itemsArray)
        {
          if (global::Translators.DotNet.Common.Utilities.GetProperty(c, null, "Text", out var textObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) && textObject != null)
          {
            columns.Add(textObject.ToString());
          }
        }
        return columns.ToArray();
      }
      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(GetColumns), "'Text'");
      return Array.Empty<string>();
    }

    /// <summary>
    /// Gets the items count.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <returns>The number of items.</returns>
    public int GetItemCount(ref ObjectUri o)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, "GetItemsCount");
      object items = GetItems(ultraListView);
      if (!global::Translators.DotNet.Common.Utilities.GetProperty(items, null, "Count", out var countObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || countObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetItemsCount", "'Count'");
        return 0;
      }
      return (int)countObject;
    }

    /// <summary>
    /// Gets the item text.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    /// <returns>The text at the specified index.</returns>
    public string GetItemText(ref ObjectUri o, int index)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, "GetItemText");
      object items = GetItems(ultraListView);
      object item = GetItem(items, index);

      if (!global::Translators.DotNet.Common.Utilities.GetProperty(item, null, "Text", out var textObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || textObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetItemText", "'Text'");
        return string.Empty;
      }
      return (string)textObject;
    }

    /// <summary>
    /// Gets the sub item text.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    /// <returns>The text at the specified sub-item index.</returns>
    public string[] GetSubItemText(ref ObjectUri o, int index)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(GetSubItemText));
      object items = GetItems(ultraListView);
      object item = GetItem(items, index);
      List<string> subItemsText = new List<string>();
      if (global::Translators.DotNet.Common.Utilities.GetProperty(item, null, "Items", out var subItemsCollection, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) && subItemsCollection != null)
      {
        foreach (var subItem in (object[])subItemsCollection)
        {
          if (global::Translators.DotNet.Common.Utilities.GetProperty(subItem, null, "Text", out var textObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) && textObject != null)
          {
            subItemsText.Add(textObject.ToString());
          }
        }
        return subItemsText.ToArray();
      }
      ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(GetSubItemText), "'Text'");
      return Array.Empty<string>();
    }

    /// <summary>
    /// Gets the view.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <returns>The current view of the UltraListView.</returns>
    public ListViewView GetView(ref ObjectUri o)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(GetSubItemText));
      if (!global::Translators.DotNet.Common.Utilities.GetProperty(ultraListView, null, "View", out var viewObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || viewObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(GetView), "'View'");
        return default(ListViewView);
      }
      return (ListViewView)Enum.Parse(typeof(ListViewView), ((Enum)viewObject).ToString());
    }

    /// <summary>
    /// Determines whether [is item selected] [the specified object].
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    /// <returns>
    ///   <c>True</c> if the specified object is selected; otherwise, <c>false</c>.
    /// </returns>
    public bool IsItemSelected(ref ObjectUri o, int index)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, "IsItemSelected");
      object items = GetItems(ultraListView);
      object item = GetItem(items, index);

      if (!global::Translators.DotNet.Common.Utilities.GetProperty(item, null, "IsSelected", out var selectedObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || selectedObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "IsItemSelected", "'Text'");
        return false;
      }
      return (bool)selectedObject;
    }

    /// <summary>
    /// Determines whether [is multi select] [the specified object].
    /// </summary>
    /// <param name="o">The object.</param>
    /// <returns>
    ///   <c>True</c> if the specified object is multi select; otherwise, <c>false</c>.
    /// </returns>
    public bool IsMultiSelect(ref ObjectUri o)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(IsMultiSelect));
      if (!global::Translators.DotNet.Common.Utilities.GetProperty(ultraListView, null, "ItemSettings", out var itemSettingsProperty, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || itemSettingsProperty == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(IsMultiSelect), "'ItemSettings'");
        return false;
      }

      if (!global::Translators.DotNet.Common.Utilities.GetProperty(itemSettingsProperty, null, "SelectionType", out var selectTypeObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || selectTypeObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(IsMultiSelect), "'SelectionType'");
        return false;
      }

      return selectTypeObject.ToString() == "Extended";
    }

    /// <summary>
    /// Rights clicks the item.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    public void RightClickItem(ref ObjectUri o, int index)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(RightClickItem));
      object items = GetItems(ultraListView);
      object item = GetItem(items, index);

      if (!global::Translators.DotNet.Common.Utilities.GetProperty(item, null, "AccessibilityObject", out var accessibleObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || accessibleObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(RightClickItem), "'AccessibilityObject'");
        return;
      }

      Point p = ((AccessibleObject)accessibleObject).Bounds.Location;
      OnPerformMouseClick((Control)ultraListView, MouseButtons.Right, 1, p.X, p.Y);
    }

    /// <summary>
    /// Sets the selected.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    /// <param name="value">if set to <c>true</c> [selected].</param>
    public void SetSelected(ref ObjectUri o, int index, bool value)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(SetSelected));
      object items = GetItems(ultraListView);
      object item = GetItem(items, index);
      if (!global::Translators.DotNet.Common.Utilities.GetProperty(ultraListView, null, "SelectionManager", out var selectionManagerObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic) || selectionManagerObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(SetSelected), "'SelectionManager'");
        return;
      }
      object[] actionParams = { item, value, false };
      if (!global::Translators.DotNet.Common.Utilities.InvokeMethod(selectionManagerObject, actionParams, "SelectItem", out var selectItemObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || selectItemObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(SetSelected), "'SelectItem'");
        return;
      }
    }

    /// <summary>
    /// Sets the view.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="view">The view.</param>
    public void SetView(ref ObjectUri o, ListViewView view)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(GetSubItemText));
      if (!global::Translators.DotNet.Common.Utilities.SetProperty(ultraListView, view, null, "View"))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(GetView), "'View'");
      }
    }

    /// <summary>
    /// Shows the item context menu.
    /// </summary>
    /// <param name="o">The object.</param>
    /// <param name="index">The index.</param>
    public void ShowItemContextMenu(ref ObjectUri o, int index)
    {
      object ultraListView = VerifyInfragisticsUltraListView(o, nameof(ShowItemContextMenu));
      object items = GetItems(ultraListView);
      object item = GetItem(items, index);
      if (!global::Translators.DotNet.Common.Utilities.GetProperty(item, null, "AccessibilityObject", out var accessibleObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || accessibleObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(ShowItemContextMenu), "'AccessibilityObject'");
        return;
      }

      Point p = ((AccessibleObject)accessibleObject).Bounds.Location;
      OnShowContextMenu((Control)ultraListView, p.X, p.Y);
    }

    #region Translator Overrides
    /// <summary>
    /// Subscribes to events that control may contain.
    /// </summary>
    /// <param name="o">The o.</param>
    public override void SubscribeToEvents(object o)
    {
      base.SubscribeToEvents(o);
      if (o == null || !global::Translators.DotNet.Common.Utilities.IsSubclassOf(o.GetType(), ULTRA_LISTVIEW_TYPE))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, $"{nameof(UltraListViewTranslator)}.{nameof(SubscribeToEvents)}: Cannot add events for {(o == null ? "<null>" : o.ToString())}");
        return;
      }
      AddItemClickedEvent(o);
      AddItemDoubleClickedEvent(o);
      AddItemsActivatedEvent(o);
      AddItemSelectedEvent(o);
    }

    /// <summary>
    ///  Unsubscribes from events that control may contain.
    /// </summary>
    /// <param name="o">The o.</param>
    public override void UnSubscribeToEvents(object o)
    {
      base.UnSubscribeToEvents(o);
      if (o == null || !global::Translators.DotNet.Common.Utilities.IsSubclassOf(o.GetType(), ULTRA_LISTVIEW_TYPE))
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, $"{nameof(UltraListViewTranslator)}.{nameof(UnSubscribeToEvents)}: Cannot remove events for {(o == null ? "<null>" : o.ToString())}");
        return;
      }
      RemoveItemClickedEvent(o);
      RemoveItemDoubleClickedEvent(o);
      RemoveItemsActivatedEvent(o);
      RemoveItemSelectedEvent(o);
    }

    #endregion


    #region Private Functions

    /// <summary>Verifies the infragistics ultra list view.</summary>
    /// <param name="o">The o.</param>
    /// <param name="methodName">Name of the method.</param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    private object VerifyInfragisticsUltraListView(ObjectUri o, string methodName)
    {
      object obj = Broker.GetObjectFromId(o.Id);
      if (obj == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, methodName, "UltraListView");
        throw new ArgumentNullException(nameof(o));
      }
      return obj;
    }

    /// <summary>Gets the items.</summary>
    /// <param name="ultraListView">The ultra list view.</param>
    /// <returns></returns>
    private object GetItems(object ultraListView)
    {
      if (!global::Translators.DotNet.Common.Utilities.GetProperty(ultraListView, null, "Items", out var itemsProperty, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || itemsProperty == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetItems", "'Items'");
        return null;
      }
      return itemsProperty;
    }

    /// <summary>Gets the item.</summary>
    /// <param name="ultraListViewItemsCollection">The ultra list view items collection.</param>
    /// <param name="index">The index.</param>
    /// <returns></returns>
    private object GetItem(object ultraListViewItemsCollection, int index)
    {
      object[] actionParams = { index };
      if (!global::Translators.DotNet.Common.Utilities.InvokeMethod(ultraListViewItemsCollection, actionParams, "GetItem", out var itemObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || itemObject == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "GetItem", "'GetItem'");
        return null;
      }
      return itemObject;
    }

    #region Subscribe and unsubscribe events
    /// <summary>Adds the item clicked event.</summary>
    /// <param name="obj">The object.</param>
    private void AddItemClickedEvent(object obj)
    {
      EventInfo ev = obj.GetType().GetEvent("ItemActivated");
      Action<object, EventArgs> handler = new Action<object, EventArgs>(OnItemClicked);
      Delegate evDelegate = Delegate.CreateDelegate(ev.EventHandlerType, handler.Target, handler.Method);
      if (evDelegate == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
        return;
      }
      ev.AddEventHandler(obj, evDelegate);
    }

    /// <summary>Called when [item clicked].</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void OnItemClicked(object sender, EventArgs e)
    {
      try
      {
        if (sender != null && global::Translators.DotNet.Common.Utilities.IsSubclassOf(sender.GetType(), ULTRA_LISTVIEW_TYPE))
        {
          if (!global::Translators.DotNet.Common.Utilities.GetProperty(sender, null, "ActiveItem", out object itemProperty, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || itemProperty == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(OnItemClicked), "'ActiveItem'");
            return;
          }

          if (!global::Translators.DotNet.Common.Utilities.GetProperty(itemProperty, null, "Index", out object indexObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || indexObject == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(OnItemClicked), "'Index'");
            return;
          }
          ThrowEvent(Broker.GetObjectId(sender), "ItemClicked", (int)indexObject);
        }
      }
      catch (Exception ex)
      {
        ScoutInterop.TraceException(TraceSource.Framework, ex);
      }
    }

    /// <summary>Adds the item double clicked event.</summary>
    /// <param name="obj">The object.</param>
    private void AddItemDoubleClickedEvent(object obj)
    {
      EventInfo ev = obj.GetType().GetEvent("ItemDoubleClick");
      Action<object, EventArgs> handler = new Action<object, EventArgs>(OnItemDoubleClicked);
      Delegate evDelegate = Delegate.CreateDelegate(ev.EventHandlerType, handler.Target, handler.Method);
      if (evDelegate == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
        return;
      }
      ev.AddEventHandler(obj, evDelegate);
    }

    /// <summary>Called when [item double clicked].</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void OnItemDoubleClicked(object sender, EventArgs e)
    {
      try
      {
        if (sender != null && global::Translators.DotNet.Common.Utilities.IsSubclassOf(sender.GetType(), ULTRA_LISTVIEW_TYPE))
        {
          if (!global::Translators.DotNet.Common.Utilities.GetProperty(sender, null, "ActiveItem", out object itemProperty, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || itemProperty == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(OnItemDoubleClicked), "'ActiveItem'");
            return;
          }

          if (!global::Translators.DotNet.Common.Utilities.GetProperty(itemProperty, null, "Index", out object indexObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || indexObject == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(OnItemDoubleClicked), "'Index'");
            return;
          }
          ThrowEvent(Broker.GetObjectId(sender), "ItemDoubleClicked", (int)indexObject);
        }
      }
      catch (Exception ex)
      {
        ScoutInterop.TraceException(TraceSource.Framework, ex);
      }
    }

    /// <summary>Adds the items activated event.</summary>
    /// <param name="obj">The object.</param>
    private void AddItemsActivatedEvent(object obj)
    {
      EventInfo ev = obj.GetType().GetEvent("ItemActivated");
      Action<object, EventArgs> handler = new Action<object, EventArgs>(OnItemsActivated);
      Delegate evDelegate = Delegate.CreateDelegate(ev.EventHandlerType, handler.Target, handler.Method);
      if (evDelegate == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
        return;
      }
      ev.AddEventHandler(obj, evDelegate);
    }

    /// <summary>Called when [item activated]. Happens when item is double clicked.</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void OnItemsActivated(object sender, EventArgs e)
    {
      try
      {
        if (sender != null && global::Translators.DotNet.Common.Utilities.IsSubclassOf(sender.GetType(), ULTRA_LISTVIEW_TYPE))
        {
          ThrowEvent(Broker.GetObjectId(sender), "ItemsActivated");
        }
      }
      catch (Exception ex)
      {
        ScoutInterop.TraceException(TraceSource.Framework, ex);
      }
    }

    /// <summary>Adds the item selected event.</summary>
    /// <param name="obj">The object.</param>
    private void AddItemSelectedEvent(object obj)
    {
      EventInfo ev = obj.GetType().GetEvent("ItemSelectionChanged");
      Action<object, EventArgs> handler = new Action<object, EventArgs>(OnItemSelected);
      Delegate evDelegate = Delegate.CreateDelegate(ev.EventHandlerType, handler.Target, handler.Method);
      if (evDelegate == null)
      {
        ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire");
        return;
      }

      ev.AddEventHandler(obj, evDelegate);
    }

    /// <summary>Called when [item selected].</summary>
    /// <param name="sender">The sender.</param>
    /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
    private void OnItemSelected(object sender, EventArgs e)
    {
      try
      {
        if (sender != null && global::Translators.DotNet.Common.Utilities.IsSubclassOf(sender.GetType(), ULTRA_LISTVIEW_TYPE))
        {
          if (!global::Translators.DotNet.Common.Utilities.GetProperty(sender, null, "SelectedItems", out object selectedItemsProperty, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || selectedItemsProperty == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(OnItemSelected), "'SelectedItems'");
            return;
          }

          if (!global::Translators.DotNet.Common.Utilities.GetProperty(selectedItemsProperty, null, "Last", out object lastItemProperty, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || lastItemProperty == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(OnItemSelected), "'Last'");
            return;
          }

          if (!global::Translators.DotNet.Common.Utilities.GetProperty(lastItemProperty, null, "Index", out object indexObject, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public) || indexObject == null)
          {
            ScoutInterop.Trace(TraceSource.Framework, TraceLevel.Info, LOG_MESSAGE, nameof(OnItemSelected), "'Index'");
            return;
          }
          ThrowEvent(Broker.GetObjectId(sender), "ItemSelected", (int)indexObject);
        }
      }
      catch (Exception ex)
      {
        ScoutInterop.TraceException(TraceSource.Framework, ex);
      }
    }

    /// <summary>Removes the item clicked event.</summary>
    /// <param name="obj">The object.</param>
    private void RemoveItemClickedEvent(object obj)
    {
      EventInfo ev = obj.GetType().GetEvent("ItemActivated");
      Action<object, EventArgs> handler = new Action<object, EventArgs>(OnItemClicked);
      Delegate evDelegate = Delegate.CreateDelegate(ev.EventHandlerType, handler.Target, handler.Method);
      ev.RemoveEventHandler(obj, evDelegate);
    }

    /// <summary>Removes the item double clicked event.</summary>
    /// <param name="obj">The object.</param>
    private void RemoveItemDoubleClickedEvent(object obj)
    {
      EventInfo ev = obj.GetType().GetEvent("ItemDoubleClick");
      Action<object, EventArgs> handler = new Action<object, EventArgs>(OnItemDoubleClicked);
      Delegate evDelegate = Delegate.CreateDelegate(ev.EventHandlerType, handler.Target, handler.Method);
      ev.RemoveEventHandler(obj, evDelegate);
    }

    /// <summary>Removes the items activated event.</summary>
    /// <param name="obj">The object.</param>
    private void RemoveItemsActivatedEvent(object obj)
    {
      EventInfo ev = obj.GetType().GetEvent("ItemActivated");
      Action<object, EventArgs> handler = new Action<object, EventArgs>(OnItemsActivated);
      Delegate evDelegate = Delegate.CreateDelegate(ev.EventHandlerType, handler.Target, handler.Method);
      ev.RemoveEventHandler(obj, evDelegate);
    }

    /// <summary>Removes the item selected event.</summary>
    /// <param name="obj">The object.</param>
    private void RemoveItemSelectedEvent(object obj)
    {
      EventInfo ev = obj.GetType().GetEvent("ItemSelectionChanged");
      Action<object, EventArgs> handler = new Action<object, EventArgs>(OnItemSelected);
      Delegate evDelegate = Delegate.CreateDelegate(ev.EventHandlerType, handler.Target, handler.Method);
      ev.RemoveEventHandler(obj, evDelegate);
    }
    #endregion
    #endregion
  }
}
