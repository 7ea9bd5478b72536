/*
 * Exposes a DevExpress LookUpEdit as a virtual combo box by reading and writing its members
 * through reflection instead of compiled references to the DevExpress types. Supports accepts an
 * element only when its runtime type name matches exactly, and the two type-name methods use that
 * test to pick the interface and target names. Every IVirtualComboBox operation first resolves the
 * ObjectUri to the live control through Broker in VerifyLookUpEdit, then reads Controls,
 * ItemIndex, Properties, DataSource or EditValue. Read failures are traced and answered with -1,
 * an empty array or no change, while an id that resolves to no object throws. SubscribeToEvents
 * wires the control's EditValueChanged to OnSelectionChanged, which reports a SelectedIndexChanged
 * virtual event through ThrowEvent.
 */
namespace RaltaRix.Translators.DotNet.DevExpress
{
    using TraceLevel = Torrovio.Interop.TraceLevel;
    using System;
    using System.CodeDom;
    using System.Collections;
    using System.ComponentModel;
    using System.Reflection;
    using global::Translators.DotNet.Common;
    using Torrovio.Interop;
    using RaltaRix.Translators.DotNet.Virtual;
    using RaltaRix.Translators.DotNet.WindowsForms;
    using RaltaRix.Virtual.Interfaces;
    using Torrovio.Remoting;

    /// <summary> LookUpEditTranslator translates a DevExpress ComboBox UI Element. </summary>
    public class LookUpEditTranslator : BaseControlTranslator, IVirtualComboBox
    {
        #region Constants
        /// <summary>
        /// Compared against the runtime type's FullName, so only this exact type name is accepted.
        /// </summary>
        private const string LOOK_UP_EDIT = "DevExpress.XtraEditors.LookUpEdit";
        /// <summary>
        /// Format string for failure traces: {0} takes the calling method's name and {1} takes the
        /// member that could not be read or set.
        /// </summary>
        private const string LOG_MESSAGE = "DevExpress.LookUpEditTranslator.{0}: Failed to get {1}";
        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>
        public LookUpEditTranslator(CVirtualBroker virtualBroker,
            IInvokeManagementService invokeManagementService)
            : base(virtualBroker, invokeManagementService)
        { }


        #region ITranslator Members

        /// <summary>
        /// Called to indicate whether the object (or any derived object) is supported by the translator.
        /// </summary>
        /// <param name="o">An object that is to be tested for support. This is typically, but is not necessarily, a window handle.</param>
        /// <returns>true if the object is supported; otherwise false.</returns>
        public override bool Supports(object o)
        {
            // This is an exact string match on the full type name, so a type derived from
            // LookUpEdit has a different FullName and is reported as unsupported.
            bool retVal = ( o.GetType().FullName == LOOK_UP_EDIT );
            if ( retVal )
                ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Info, "DevExpress.LookUpEditTranslator.Supports '{0}'", LOOK_UP_EDIT );

            return retVal;
        }

        /// <summary>
        /// Returns a string representing a Virtual Interface Type Name given the supported UI Element.
        /// </summary>
        /// <param name="o">A supported UI Element.</param>		
        /// <returns>The Virtual Interface Type Name that is represented by the UI Element or String.Empty if the UI Element is not supported by the translator.</returns>
        public override string VirtualInterfaceTypeName(object o)
        {
            // Assembly-qualified in "Type,Assembly" form; an unsupported element yields an empty
            // string instead of a name.
            return ( Supports( o ) ) ? "RaltaRix.Virtual.Interfaces.IVirtualComboBox,RaltaRix.Virtual.Interfaces" : string.Empty;
        }

        /// <summary>
        /// Returns a string representing a Target .NET Type Name given the supported UI Element.
        /// </summary>
        /// <param name="o">A supported UI Element.</param>
        /// <returns>The Target .NET Type Name that is represented by the UI Element or String.Empty if the UI Element is not supported by the translator.</returns>
        public override string TargetTypeName(object o)
        {
            // Same Supports test as the interface name, so the two names are always returned
            // together or not at all.
            return ( Supports( o ) ) ? "RaltaRix.Adapters.Virtual.VirtualTargets.VirtualComboBox, RaltaRix.Adapters.Virtual" : string.Empty;
        }
        #endregion

        #region IVirtualComboBox Members

        /// <summary>
        /// Gets the count of the items contained in the LookUpEdit's DataSource. 
        /// This assumes that the DataSource implements IList or IListSource. If its a custom object, modify this method to suit your needs.
        /// If the DataSource does not contain a IList, return -1.
        /// </summary>
        /// <param name="o">The UI Element.</param>
        /// <returns>The count of items contained in the LookUpEdit's DataSource or -1 if no IList is available.</returns>
        public virtual int GetCount( ref ObjectUri o )
        {
            // The name passed here is "GetRowCount", so a failed lookup is traced under that name
            // and not under GetCount.
            object control = VerifyLookUpEdit( o, "GetRowCount" );
            int count = GetRowCount( control );
            // Zero is a valid count and is returned as is; only the -1 that GetRowCount uses for
            // an unreadable or unsupported DataSource falls through to the error trace.
            if ( count >= 0 ) return count;

            ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Error, "DevExpress.LookUpEditTranslator:DataSource is null or does not implement IList or IListSource - Count cannot be determined" );
            return -1;
        }

        /// <summary>
        /// Gets the contents of the LookUpEdit.
        /// </summary>
        /// <param name="o">The UI Element.</param>
        /// <returns>An array of string containing the contents of the LookUpEdit.</returns>
        public virtual string[] GetItems( ref ObjectUri o )
        {
            object control = VerifyLookUpEdit( o, "GetItems" );

            // Receives the Controls collection read by reflection; when the read fails or yields
            // null, an empty array is returned.
            object value;

            //LookUpEdit contains a collection of LookUpEditLookUpItems
            if ( Utilities.GetProperty( control, null, "Controls", out value, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null ) && value != null )
            {
                ICollection controls = value as ICollection;

                object visibleText;
                ArrayList arrayList = new ArrayList();
                // Items are read in collection order, so the index of each string matches the
                // order of the Controls collection.
                foreach ( object controlItem in controls )
                {
                    // An item whose VisibleText cannot be read is skipped after a warning, so the
                    // result can be shorter than Controls; a null text is added as an empty string
                    // and keeps its place.
                    if ( Utilities.GetProperty( controlItem, null, "VisibleText", out visibleText, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null ) == false )
                        ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetItems", "'VisibleText'" );
                    else if ( visibleText == null )
                        arrayList.Add( string.Empty ); //handle null case
                    else
                        arrayList.Add( ( string ) visibleText );
                }
                // ArrayList.CopyTo copies the collected texts into a typed string array of exactly
                // the collected length.
                var retVal = new string[arrayList.Count];
                arrayList.CopyTo( retVal );
                return retVal;
            }

            // Reached when Controls could not be read or was null; callers get an empty array
            // instead of an exception.
            ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetItems", "'Controls'" );
            return new string[] { }; ;
        }

        /// <summary>
        /// Gets the currently selected index for the LookUpEdit.
        /// </summary>
        /// <param name="o">The UI Element.</param>
        /// <returns>The currently selected index.</returns>
        public virtual int GetSelectedIndex( ref ObjectUri o )
        {
            // Reads ItemIndex by reflection and converts it with Convert.ToInt32, so any integral
            // value type the property returns is accepted.
            object control = VerifyLookUpEdit( o, "GetSelectedIndex" );

            object itemIndex;
            if ( Utilities.GetProperty( control, null, "ItemIndex", out itemIndex, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null ) )
                return Convert.ToInt32( itemIndex );
            // A failed read is only traced; -1 is returned in its place.
            ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "GetSelectedIndex", "itemIndex" );
            return -1;
        }

        /// <summary>
        /// Selects the item at the indicated index.
        /// </summary>
        /// <param name="o">The UI Element.</param>
        /// <param name="index">The index of the item to select.</param>
        public virtual void SetSelectedIndex( ref ObjectUri o, int index )
        {
            //get the LookUpEdit
            object control = VerifyLookUpEdit( o, "SetSelectedIndex" );

            //attempt to modify it
            if ( Utilities.SetProperty( control, index, null, "ItemIndex" ) ) return;

            // A failed write is traced but not thrown, so a caller cannot tell from this method
            // whether the selection changed.
            ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SetSelectedIndex", "ItemIndex" );
        }

        /// <summary>
        /// Occurs when the index in the LookUpEdit is modified.
        /// </summary>
        public virtual event VirtualEventDelegate SelectedIndexChanged
        {
            // Handlers added or removed through these accessors are discarded; listeners are
            // notified by ThrowEvent in OnSelectionChanged with the name "SelectedIndexChanged".
            add
            {
                //no-op for sub-class
            }
            remove
            {
                //no-op for sub-class
            }
        }

        /// <summary>
        /// Inserts a single line of text into the LookUpEdit.
        /// </summary>
        /// <param name="o">The UI Element.</param>
        /// <param name="value">The string to set the text to.</param>
        public override void SetText( ref ObjectUri o, string value )
        {
            //get the LookUpEdit
            object control = VerifyLookUpEdit( o, "SetText" );

            object properties;
            // The runtime type of a RepositoryItemLookUpEdit instance is passed to the Properties
            // lookup as its type argument.
            Type properiesType = DevExpressUtilities.GetInstance( "DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit", false ).GetType();
            //get the 'RepositoryItemLookUpEdit', which contains the methods for manipulating DataSource
            if ( Utilities.GetProperty( control, null, "Properties", out properties, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, properiesType, null ) && properties != null )
            {
                // The LookUpEdit selects by key, not by the text shown, so the text must first be
                // turned into a key. For example, display text "Blue" mapped to key 3 makes
                // GetKeyValueByDisplayText return 3, and EditValue is then set to 3.
                object editValue;

                // DisplayValues (text) in a LookUpEdit are mapped to a value in the DataSource. Need to determine the corresponding value
                //  In order for the text to match, the DisplayMember property must map to a string
                if ( Utilities.InvokeMethod( properties, new object[] { value }, "GetKeyValueByDisplayText", out editValue, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic ) == false ||
                     editValue == null || editValue == DBNull.Value )
                {
                    // A failed call, a null key and DBNull all mean the text was not found among
                    // the display values; the control is left unchanged.
                    ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Error, "LookUpEditTranslator.SetText: Cannot find text '{0}' in the LookUpEdit's Display Values", value );
                    return;
                }

                // Setting EditValue to the key is what changes the selection, which in turn raises
                // EditValueChanged if SubscribeToEvents has been called.
                if ( Utilities.SetProperty( control, editValue, null, "EditValue" ) == false )
                {
                    ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Error, "LookUpEditTranslator.SetText: Cannot set text '{0}' in the LookUpEdit's EditValue", editValue );
                    return;
                }
            }
            else
                ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Warning, "LookUpEditTranslator.SetText: Failed to get 'Properties' or 'Properties' was null" );
        }

        /// <summary>
        /// Subsubscribes the translator to events occurring in the UI Element and raises VirtualEvents in response.
        /// </summary>
        /// <param name="o">The UI Element.</param>
        public override void SubscribeToEvents( object o )
        {
            // The base subscriptions are made first, so this override only adds the
            // EditValueChanged handling on top of them.
            base.SubscribeToEvents( o );

            if ( o != null )
            {
                // The event is found by name on the runtime type; if it is missing, the warning
                // says that selection changes will not be reported.
                EventInfo eventInfo = o.GetType().GetEvent( "EditValueChanged" );
                if ( eventInfo == null )
                {
                    ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "'EditValueChanged', event will not fire" );
                    return;
                }
                // An Action wraps OnSelectionChanged only to supply a Target and MethodInfo for
                // CreateDelegate.
                var callback = new Action<object, EventArgs>( OnSelectionChanged );
                // The event's handler type differs from Action, so a delegate of the event's own
                // type is built from the same instance and method before it can be attached.
                Delegate handler = System.Delegate.CreateDelegate( eventInfo.EventHandlerType, callback.Target, callback.Method );
                if ( handler == null )
                    ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Warning, LOG_MESSAGE, "SubscribeToEvents", "converted event handler, event will not fire" );
                else eventInfo.AddEventHandler( o, handler );
            }
        }

        /// <summary>
        /// Unsubscribes the translator to events occurring in the UI Element and raises VirtualEvents in response.
        /// </summary>
        /// <param name="o">The UI Element.</param>
        public override void UnSubscribeToEvents( object o )
        {
            base.UnSubscribeToEvents( o );

            if ( o != null )
            {
                // Mirrors SubscribeToEvents; when the event is missing nothing was attached, so
                // nothing is removed.
                EventInfo eventInfo = o.GetType().GetEvent( "EditValueChanged" );
                if ( eventInfo != null )
                {
                    // A new delegate is built here; delegates compare equal when their target and
                    // method match, so it removes the one added in SubscribeToEvents.
                    var handler = new Action<object, EventArgs>( OnSelectionChanged );
                    Delegate converted = System.Delegate.CreateDelegate( eventInfo.EventHandlerType, handler.Target, handler.Method );
                    if ( converted != null ) eventInfo.RemoveEventHandler( o, converted );
                }
            }
        }

        #endregion

        #region private methods

        /// <summary>
        /// Raises a SelectedIndexChanged interop event when the SelectedIndex for the LookUpEdit has changed
        /// </summary>
        /// <param name="sender">The LookUpEdit</param>
        private void OnSelectionChanged( object sender, EventArgs e )
        {
            // Runs inside the control's event invocation, so any exception is traced and swallowed
            // instead of propagating into the control.
            try
            {
                // The sender is turned back into its broker object id, so the virtual event names
                // the same element the ObjectUri calls refer to.
                if ( sender != null )
                    ThrowEvent( Broker.GetObjectId( sender ), "SelectedIndexChanged" );
            }
            catch ( Exception exc )
            {
                ScoutInterop.TraceException( TraceSource.Framework, exc );
            }
        }

        /// <summary>
        /// Gets the Count of items contained in the LookUpEdit's DataSource.
        /// Assumes the DataSource implements IList or IListSource.
        /// If DataSource is not set or does not implement either interface, will return -1.
        /// </summary>
        private int GetRowCount( object control )
        {
            //get the 'properties' of the LookUpEdit, which contains the methods for manipulating DataSource
            object properties;
            // Only the runtime type of this instance is used, as the expected type of the
            // Properties value.
            object instance = DevExpressUtilities.GetInstance( "DevExpress.XtraEditors.Repository.RepositoryItemLookUpEdit", false );
            if ( Utilities.GetProperty( control, null, "Properties", out properties, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, instance.GetType(), null ) && properties != null )
            {
                //get the DataSource - most methods will immediately return the list associated with the control if its set
                //  otherwise, we cant return anything (without using a visual indexer)
                object dataSource;
                // DataSource is read from Properties, not from the control itself.
                if ( Utilities.GetProperty( properties, null, "DataSource", out dataSource, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public, null, null ) && dataSource != null )
                {
                    // An IList gives its count directly; an IListSource, such as a DataTable, is
                    // asked for its list first and that list is counted. Any other DataSource type
                    // falls through to -1 without a trace.
                    if ( dataSource is IList )
                        return ( ( IList ) dataSource ).Count;
                    else if ( dataSource is IListSource )
                        return ( ( IListSource ) dataSource ).GetList().Count;
                }
                else
                    ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Warning, "LookUpEditTranslator.GetRowCount: Failed to get 'DataSource' or 'DataSource' was null" );
            }
            else
                ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Warning, "LookUpEditTranslator.GetRowCount: Failed to get 'Properties' or 'Properties' was null" );

            // Shared failure value for a missing Properties, a missing or null DataSource, or an
            // unsupported DataSource type; GetCount relies on it being negative.
            return -1;
        }

        /// <summary>
        /// Verifies the object id, throws an exception if the value is null or the id maps to a null object.
        /// </summary>
        /// <param name="o">The UI Element.</param>
        /// <param name="methodName">The name of the method attemting to perform a LookUpEdit operation.</param>
        /// <returns>The LookUpEdit UI Element.</returns>
        private object VerifyLookUpEdit( ObjectUri o, string methodName )
        {
            // Every public combo box operation goes through here, so they all need the id to map
            // to a live object in the broker.
            object control = Broker.GetObjectFromId( o.Id );
            if ( control == null )
            {
                ScoutInterop.Trace( TraceSource.Framework, TraceLevel.Error, LOG_MESSAGE, methodName, "LookUpEdit" );
                // A stale or unknown id throws instead of returning a failure value, unlike the
                // reflection read failures in the callers.
                throw new ArgumentNullException( "o" );
            }
            return control;
        }
        #endregion
    }

}
