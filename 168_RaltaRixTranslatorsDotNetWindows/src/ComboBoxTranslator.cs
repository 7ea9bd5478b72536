/*
 * Exposes Windows Forms ComboBox controls through both the basic and the extended virtual
 * list-control interfaces. Each call resolves the ObjectUri id through the broker to the live
 * ComboBox, then reads or changes its items and selection. The Ex methods are built on the basic
 * ones or on the control's own text search. SubscribeToEvents connects the control's
 * SelectedIndexChanged to a handler that raises the virtual event through ThrowEvent, and
 * UnSubscribeToEvents disconnects it. Reads and SetSelectedItemEx throw for an unresolved id,
 * whereas SetSelectedIndex ignores one.
 */
#region Using Directives
using System;
using System.Windows.Forms;
using Torrovio.Interop;
using RaltaRix.Virtual.Interfaces;
using RaltaRix.Translators.DotNet.Virtual;
using Torrovio.Remoting;
#endregion

namespace RaltaRix.Translators.DotNet.WindowsForms
{
	/// <summary>
	/// Summary description for ComboBoxTranslator.
	/// </summary>
  public class ComboBoxTranslator : BaseControlTranslator, IVirtualComboBox, IVirtualListControlEx {

    #region Constructor
    /// <summary>
    /// Initializes a new instance of the ComboBoxTranslator class.
    /// </summary>
    public ComboBoxTranslator( CVirtualBroker virtualBroker, IInvokeManagementService invokeManagementService )
          : base( virtualBroker, invokeManagementService ) {
    }
    #endregion

    #region Supports
    /// <summary>
    /// Determines if an object is supported by this translator.
    /// </summary>
    public override bool Supports( object o ) {

      if( o == null )
        return false;
      else if( o is System.Windows.Forms.ComboBox )
        return true;
      else
        return false;
    }
    #endregion

    #region VirtualInterfaceTypeName
    /// <summary>
    /// Gets the Virtual Target Interface Type Name
    /// </summary>
    public override string VirtualInterfaceTypeName( object o ) {

      if( Supports( o ) ) {
        // Two interface names joined by '|', one for each virtual interface this translator
        // implements, with the extended one first.
        return "RaltaRix.Virtual.Interfaces.IVirtualListControlEx, RaltaRix.Virtual.Interfaces" +
             "|RaltaRix.Virtual.Interfaces.IVirtualComboBox, RaltaRix.Virtual.Interfaces";
      }
      return String.Empty;
    }
    #endregion

    #region TargetTypeName
    /// <summary>
    /// Gets the Target Type that the translator translates object to
    /// </summary>
    /// <param name="o"></param>
    /// <returns></returns>
    public override string TargetTypeName( object o ) {

      if( Supports( o ) ) {
        // Names the extended combo-box target type, which matches the extended interface
        // advertised in VirtualInterfaceTypeName.
        return "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualComboBoxEx, RaltaRix.Adapters.Virtual";
      }
      return String.Empty;
    }
    #endregion

    #region IVirtualListControl Members

    #region GetCount
    /// <summary>
    /// Gets the item count on combobox
    /// </summary>
    public virtual int GetCount( ref ObjectUri o ) {

      System.Windows.Forms.ComboBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.ComboBox;

      if( control == null )
        throw new System.ArgumentNullException("o");

      return control.Items.Count;
    }
    #endregion

    #region GetItems
    /// <summary>
    /// Gets the items
    /// </summary>
    public virtual string[] GetItems( ref ObjectUri o ) {
      System.Windows.Forms.ComboBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.ComboBox;

      if( control == null )
        throw new System.ArgumentNullException("o");

      // Items are reduced to their ToString text, so an empty list gives an empty array and the
      // result is a snapshot of the list at call time.
      string[] s = new string[ control.Items.Count ];

      for( int i=0; i<control.Items.Count; i++ ) {
        s[i] = control.Items[i].ToString();
      }
      return s;

    }
    #endregion

    #region GetSelectedIndex
    /// <summary>
    /// Gets the Selected Index
    /// </summary>
    public virtual int GetSelectedIndex( ref ObjectUri o ) {
      System.Windows.Forms.ComboBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.ComboBox;

      if( control == null )
        throw new System.ArgumentNullException("o");

      // Gives -1 when nothing is selected, as ComboBox.SelectedIndex does.
      return control.SelectedIndex;
    }
    #endregion

    #region SetSelectedIndex
    /// <summary>
    /// Sets the Selected Index
    /// </summary>
    public virtual void SetSelectedIndex( ref ObjectUri o, int index ) {
      System.Windows.Forms.ComboBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.ComboBox;

      // There is no range check here: an out-of-range index surfaces as the control's own
      // exception, while an unresolved id does nothing.
      if( control != null )
        control.SelectedIndex = index;
    }
    #endregion

    #region SelectedIndexChanged
    /// <summary>
    /// Event that occurs when SelectedIndex Changed
    /// </summary>
    public virtual event VirtualEventDelegate SelectedIndexChanged {
      // Handlers are not stored; selection changes reach remote listeners through
      // OnSelectedIndexChanged.
      add {
      }
      remove {
      }
    }
    #endregion

    #endregion

    #region IVirtualListControlEx Members
    public int GetCountEx( ref ObjectUri o ) {
      return GetCount( ref o );
    }

    /// <summary>
    /// Builds the full item list first and then copies the requested slice, so startIndex plus
    /// count must lie within the items, or Array.Copy throws.
    /// </summary>
    public string[] GetItemsEx( ref ObjectUri o, int startIndex, int count ) {
      string[] items = GetItems( ref o );
      string[] subItems = new string[ count ];

      // For five items, startIndex 2 and count 3 copy items 2, 3 and 4 into positions 0 to 2 of
      // the result.
      Array.Copy( items, startIndex, subItems, 0, count );

      return subItems;
    }

    public string GetSelectedItemEx( ref ObjectUri o ) {
      System.Windows.Forms.ComboBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.ComboBox;

      if( control == null )
        throw new System.ArgumentNullException("o");

      // A missing selection is returned as null rather than as empty text, so callers can tell no
      // selection apart from an empty item.
      object item = control.SelectedItem;

      if( item != null )
        return item.ToString();
      else
        return null;
  }

    public void SetSelectedItemEx( ref ObjectUri o, string value ) {
      System.Windows.Forms.ComboBox control = Broker.GetObjectFromId( o.Id ) as System.Windows.Forms.ComboBox;

      if( control == null )
        throw new System.ArgumentNullException("o");

      // Case-insensitive exact match on item text; when several items share the text, the first
      // matching index is used.
      int index = control.FindStringExact( value );

      if( index == -1 ) {
        ArgumentException ex = new ArgumentException(string.Format("DotNet.WindowsForms.ComboBoxTranslator.SetSelectedItemEx: Could not find item with the text {0}.", value));
        // The exception is traced before it is thrown, so the failure is recorded even if a caller
        // catches it.
        ScoutInterop.TraceException(TraceSource.Framework, ex);
        throw ex;
      }
      // Selecting by index raises SelectedIndexChanged when the index changes, and the subscribed
      // handler forwards that event.
      control.SelectedIndex = index;
    }
    #endregion

    #region SubscribeToEvents
    /// <summary>
    /// Subscribes to host events
    /// </summary>
    /// <param name="o"></param>
    public override void SubscribeToEvents( object o ) {

      //Always call base
      base.SubscribeToEvents( o );

      // Only ComboBox instances get the selection handler; other objects keep just the base
      // subscriptions.
      System.Windows.Forms.ComboBox control = o as System.Windows.Forms.ComboBox;

      if( control != null ) {
        // SelectedIndexChanged
        control.SelectedIndexChanged += new System.EventHandler(OnSelectedIndexChanged);
      }
    }
    #endregion

    #region UnSubscribeToEvents
    /// <summary>
    /// UnSubscribes from host events
    /// </summary>
    /// <param name="o"></param>
    public override void UnSubscribeToEvents(object o) {

      //Always call base
      base.UnSubscribeToEvents( o );

      // Removing with a new delegate matches the one added in SubscribeToEvents, because delegate
      // equality compares target and method.
      System.Windows.Forms.ComboBox control = o as System.Windows.Forms.ComboBox;

      if( control != null ) {
        // SelectedIndexChanged
        control.SelectedIndexChanged -= new System.EventHandler(OnSelectedIndexChanged);
      }
    }
    #endregion

    #region OnSelectedIndexChanged
    /// <summary>
    /// Handles the SelectedIndex changed Event
    /// </summary>
    protected virtual void OnSelectedIndexChanged( object sender, System.EventArgs e ) {
      // The sender is checked so that only a ComboBox source raises the virtual
      // SelectedIndexChanged event.
      System.Windows.Forms.ComboBox control = sender as System.Windows.Forms.ComboBox;
      if( control != null ) {
        ThrowEvent( Broker.GetIdFromObject( control ), "SelectedIndexChanged" );
      }
    }
    #endregion
  }
}
