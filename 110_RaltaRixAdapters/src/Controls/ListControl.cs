using System.ComponentModel;
using RaltaRix.Adapters.Targets;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using RaltaRix.Utils;
using Torrovio.Exceptions;
using Torrovio.Shared;
using System;
using System.Data;
using Description = System.ComponentModel.DescriptionAttribute;
using RaltaRix.ComponentModel;

namespace RaltaRix.Adapters.Controls
{
    /// <summary>
    ///  An SDL class that represents a ListControl control.  This could be any kind of list-based UI element - such as a 
    ///  select element within an HTML page or a combobox widget within a Windows application.
    ///  ListControl provides a common interface for selecting and extracting information from a list of values 
    ///  presented to the user for selection.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class ListControl : Control
    {
        #region Public Properties

        /// <summary>
        /// Set to true to use GDI to capture text.
        /// Set to false to use default method.
        /// Only applicable for owner-drawn list boxes.
        /// Other list boxes will throw a not supported exception.
        /// </summary>
        [DefaultValue(false)]
        [MemberVisibility(MemberVisibilityLevel.Expert)]
        [@Description("Set to true to use GDI to capture text. Set to false to use default method. " +
                     "Only applicable for owner-drawn list boxes. Other list boxes will throw a " +
                     "not supported exception.")]
        public virtual bool UseGDI
        {
            get { return mUseGDI; }
            set { mUseGDI = value; }
        }
        /// <summary>
        /// Every GetItems call in this class passes this flag, so it affects Items, DataTable,
        /// SelectedItem and wildcard searches alike.
        /// </summary>
        private bool mUseGDI;

        /// <summary>
        /// Gets or sets the index specifying the currently selected item.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Standard)]
        [Category("Data")]
        [@Description("Gets or sets the index specifying the currently selected item.")]
        public virtual int SelectedIndex
        {
            get
            {
                IListControlTarget target = VerifyListControlTarget();
                return target.SelectedIndex;
            }
            set
            {
                IListControlTarget target = VerifyListControlTarget();
                target.SelectedIndex = value;
            }
        }

        /// <summary>
        /// Gets or sets the text specifying the currently selected item.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Standard)]
        [Category("Data")]
        [@Description("Gets or sets the text specifying the currently selected item.")]
        public virtual string SelectedItem
        {
            get
            {
                // Targets that implement IListControlExTarget read the selection themselves; other
                // targets derive the text from the index and the item list.
                if (!(Target is IListControlExTarget idleTarget))
                {
                    IListControlTarget target = VerifyListControlTarget();

                    // The index and the items come from two separate target calls, so the bounds
                    // check also covers a list that shrank between them.
                    int selectedIndex = target.SelectedIndex;

                    var items = target.GetItems(UseGDI);

                    // A negative index, which can mean no selection, or an index past the end of
                    // the item list gives null instead of throwing.
                    if (selectedIndex >= 0 && selectedIndex < items.Length)
                    {
                        return items[selectedIndex];
                    }
                    else
                    {
                        return null;
                    }
                }
                else
                {
                    return idleTarget.SelectedItem;
                }

            }

            set
            {
                if (!(Target is IListControlExTarget idleTarget))
                {
                    // The value is matched as a wildcard pattern, so the first item it matches is
                    // selected, not necessarily an item with exactly this text.
                    if (!SelectItem(value))
                    {
                        // Setting text that matches nothing fails loudly here, while SelectItem
                        // only returns false.
                        throw new BaseApplicationException(string.Format("Could not find item with the text {0}.", value));
                    }
                }
                else
                {
                    // The extended target receives the text as given, with no wildcard search in
                    // this class.
                    idleTarget.SelectedItem = value;
                }
                
            }
        }

        /// <summary>
        /// Gets a DataTable filled with all of the items in the listbox
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Standard)]
        public virtual DataTable DataTable
        {
            get
            {
                IListControlTarget target = VerifyListControlTarget();
                // Each read builds a new table from a fresh item list, so later changes to the
                // list do not show in a table already returned.
                return CreateDataTable(target.GetItems(UseGDI));
            }
        }

        /// <summary>
        /// Gets an object representing the collection of the items contained in this ListControl.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Standard)]
        [Category("Data")]
        [@Description("Gets an object representing the collection of the items contained in this ListControl.")]
        public virtual string[] Items
        {
            get
            {
                IListControlTarget target = VerifyListControlTarget();
                return target.GetItems(UseGDI);
            }
        }

        /// <summary>
        /// Gets the control target associated with the control.
        /// </summary>
        /// <returns></returns>
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Expert)]
        public virtual IListControlTarget ListControlTarget
        {
            // This performs no verification and returns null when ControlTarget is not a list
            // target.
            get { return ControlTarget as IListControlTarget; }
        }

        #endregion Public Properties

        #region Public Events

        /// <summary>
        ///  Occurs when the SelectedIndex property has changed.
        /// </summary>
        [ExpeditorPropertyDefinition("SelectedItem", ValueSource.Property, "SelectedItem", ValueSetTechnique.Property, "SelectedItem")]
        [Synchronicity(Synchronicity.Synchronous)]
        [MemberVisibility(MemberVisibilityLevel.Standard)]
        [Category("Behavior")]
        public event EventHandler SelectedIndexChanged
        {
            add
            {
                // The target subscription is handed to AddEventHandler as a callback rather than
                // attached directly. It must use the same method group as the remove accessor and
                // UnregisterEvents, or -= would leave the handler attached.
                AddEventHandler(SelectedIndexChangedEvent,
                                value,
                                () => ListControlTarget.SelectedIndexChanged += OnSelectedIndexChanged);
            }
            remove
            {
                RemoveEventHandler(SelectedIndexChangedEvent,
                                   value,
                                   () => ListControlTarget.SelectedIndexChanged -= OnSelectedIndexChanged);
            }
        }






        /// <summary>
        ///  Occurs when the list has been updated.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Standard)]
        public event EventHandler Updated
        {
            add
            {
                AddEventHandler(UpdatedEvent, value, () => ListControlTarget.Updated += OnUpdated);
            }
            remove
            {
                RemoveEventHandler(UpdatedEvent, value, () => ListControlTarget.Updated -= OnUpdated);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The argument.</param>
        [@Description("Occurs when the SelectedIndex property has changed.")]
        protected virtual void OnSelectedIndexChanged(object sender, EventArgs args)
        {
            // The target's sender is not passed on; only the args are raised to this control's
            // handlers, asynchronously.
            FireEventAsynchronously(SelectedIndexChangedEvent, args);
        }

        /// <summary>
        ///  Raises the event.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The argument.</param>
        [@Description("Occurs when the SelectedIndex property has changed.")]
        protected virtual void OnUpdated(object sender, EventArgs args)
        {
            FireEventAsynchronously(UpdatedEvent, args);
        }

        /// <summary>
        /// Finds the index of the first item that contains the specified wildcard.
        /// </summary>
        /// <param name="wildcard">The wildcard.</param>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.Advanced)]
        public virtual int FindItem(string wildcard)
        {
            IListControlTarget target = VerifyListControlTarget();
            return FindItem(target, wildcard);
        }

        /// <summary>
        /// Selects the item that contains the specified wildcard.
        /// </summary>
        /// <param name="wildcard">The wildcard.</param>
        /// <returns>True if an item was found and selected; otherwise false.</returns>
        [MemberVisibility(MemberVisibilityLevel.Standard)]
        public virtual bool SelectItem(string wildcard)
        {
            IListControlTarget target = VerifyListControlTarget();
            int index = FindItem(target, wildcard);

            if (index > -1)
            {
                target.SelectedIndex = index;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Gets the target of this control and verifies that it implements IListControlTarget.
        /// </summary>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.Expert)]
        public virtual IListControlTarget VerifyListControlTarget()
        {
            // The as cast yields null when the verified target is not an IListControlTarget, and
            // callers dereference the result without a check.
            return VerifyTarget() as IListControlTarget;
        }

        /// <summary>
        /// Internal method that allows derived types to override find behavior by implementing their own IListControlTarget.
        /// </summary>
        /// <param name="target">The target.</param>
        /// <param name="wildcard">The wildcard.</param>
        /// <returns></returns>
        protected virtual int FindItem(IListControlTarget target, string wildcard)
        {
            // The result stays -1 when the list is empty or no item matches.
            int index = -1;
            string[] items = target.GetItems(UseGDI);
            for (int i = 0; i < items.Length; i++)
            {
                // The scan stops at the first match, so with duplicate items the lowest index
                // wins.
                if (CompareWildcardString(wildcard, items[i]))
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Creates the datatable.
        /// </summary>
        /// <param name="items">The items.</param>
        /// <returns></returns>
        protected virtual DataTable CreateDataTable(string[] items)
        {
            var dataTable = new DataTable(Name);
            // Columns added without a type default to string, so Index values are stored as text.
            // Items {"Red", "Green"} become rows ("0", "Red") and ("1", "Green").
            dataTable.Columns.Add("Index");
            dataTable.Columns.Add("Text");

            // An empty item array still returns a table with both columns and no rows.
            if (items.Length > 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    object[] values = new object[2];
                    values[0] = i;
                    values[1] = items[i];
                    dataTable.Rows.Add(values);
                }
            }

            return dataTable;
        }

        /// <summary>
        /// Returns the Type of target that is allowed for this control.
        /// </summary>
        /// <returns>
        /// </returns>
        protected override Type GetAllowedTargetType()
        {
            // This limits the targets the control accepts to list targets, which the casts in this
            // class depend on.
            return typeof(IListControlTarget);
        }

        /// <summary>
        /// Registers any necessary target events.
        /// </summary>
        protected override void RegisterEvents()
        {
            base.RegisterEvents();
            EventHandlerList events = Events;
            // Only events that already have handlers in the Events list are hooked to the target.
            // This keeps the target free of unused subscriptions and mirrors UnregisterEvents.
            if (events[SelectedIndexChangedEvent] != null)
            {
                ListControlTarget.SelectedIndexChanged += OnSelectedIndexChanged;
            }
            if (events[UpdatedEvent] != null)
            {
                ListControlTarget.Updated += OnUpdated;
            }
        }

        /// <summary>
        /// Unregisters any registered target events.
        /// </summary>
        protected override void UnregisterEvents()
        {
            base.UnregisterEvents();
            EventHandlerList events = Events;
            // This check must match RegisterEvents so that only the handlers attached there are
            // removed.
            if (events[SelectedIndexChangedEvent] != null)
            {
                ListControlTarget.SelectedIndexChanged -= OnSelectedIndexChanged;
            }
            if (events[UpdatedEvent] != null)
            {
                ListControlTarget.Updated -= OnUpdated;
            }
        }

        public override void OnDeserializationComplete(object sender)
        {
            base.OnDeserializationComplete(sender);
        }

        #endregion Protected Methods

        #region Recorder Helper Methods

        /// <summary>
        /// This method is intended to be used by the recorder and not for automation development.
        /// </summary>
        /// <param name="value">The value.</param>
        [MemberVisibility(MemberVisibilityLevel.Expert)]
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        public override void SetValue(object value)
        {
            // A null value leaves the selection unchanged.
            if (value == null)
            {
                return;
            }
            string strValue = ConvertHelper.SafeConvert<string>(value);
            // FindItem returns -1 when nothing matches, and that -1 is then assigned as the
            // selected index.
            var index = FindItem(strValue);
            SelectedIndex = index;
            // Both assignments apply the value: the index first, then the text. For a target
            // without IListControlExTarget the text assignment searches again and throws when
            // nothing matches.
            SelectedItem = strValue;
        }

        /// <summary>
        /// This method is intended to be used by the recorder and not for automation development.
        /// </summary>
        /// <returns></returns>
        [MemberVisibility(MemberVisibilityLevel.Expert)]
        [Obsolete("This method is intended to be used by the recorder and not for automation development in later versions of 19.1 and 22.1")]
        public override object GetValue()
        {
            return SelectedItem;
        }

        #endregion Recorder Helper Methods

        /// <summary>
        /// The static objects are identity keys into the Events list and are shared by all
        /// instances; EventName supplies the public name.
        /// </summary>
        [EventName("SelectedIndexChanged")]
        protected static readonly object SelectedIndexChangedEvent = new object();

        [EventName("Updated")]
        protected static readonly object UpdatedEvent = new object();
    }
}
