using System;
using System.ComponentModel;
using System.Drawing;

using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Targets;
using RaltaRix.TypeManagement;
using RaltaRix.Design;
using RaltaRix.Extensions;
using System.Data;

// **********************************************************************************************
//    !!! WARNING !!!
// **********************************************************************************************
// Adding controls to this namespace may make them visible from Expeditor.  
// If they are not fully tested adding them may have a negative impact. Only 
// add completed controls to this namespace (e.g., SapButton).
// **********************************************************************************************
namespace RaltaRix.Adapters.SAP.Controls
{
    /// <summary>
    /// SapComboBox exposes interface and behavior of SAP dropdown list element.
    /// </summary>
    [ToolboxBitmap(typeof(System.Windows.Forms.ComboBox))]
    [DesignerCategory("Code"), ToolboxItem(false)]
    public class SapComboBox : SapControl
    {
        #region Event keys

        [EventName("SelectedIndexChanged")]
        protected static readonly object SelectedIndexChangedEvent = new object();

        [EventName("Updated")]
        protected static readonly object UpdatedEvent = new object();

        #endregion

        #region Public properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        [Category("Data"), Description("Gets or sets the index specifying the currently selected item.")]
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

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        [Category("Data"), Description("Gets or sets the text specifying the currently selected item.")]
        public virtual string SelectedItem
        {
            get
            {
                IListControlTarget target = VerifyListControlTarget();
                int index = target.SelectedIndex;
                // The index and the items are read from the target in two separate calls. The
                // bounds check turns an index of -1, or an index past the end (5 with 3 items),
                // into null.
                string[] items = target.GetItems(false);
                if (index >= 0 && index < items.Length)
                {
                    return items[index];
                }
                return null;
            }
            set
            {
                // The value is used as a wildcard pattern, so the first item that matches it is
                // selected, which need not be an item equal to the value. When nothing matches, an
                // exception is thrown rather than the selection being left as it was.
                if (!SelectItem(value))
                {
                    throw new Torrovio.Exceptions.BaseApplicationException(String.Format("Could not find item with the text {0}.", value));
                }
            }
        }

        /// <summary>
        /// Returns a <see cref="DataTable"/> from the contents of the proxy drop-down.  This 
        /// <see cref="DataTable"/> has the following structure:<br/>
        /// - column 1: Index<br/>
        /// - column 2: Text
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        public virtual DataTable DataTable
        {
            get
            {
                IListControlTarget target = VerifyListControlTarget();
                // A new table is built on every read. Edits to it are not written back to the
                // drop-down.
                return CreateDataTable(target.GetItems(false));
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        [Category("Data"), Description("Gets an object representing the collection of the items contained in this ComboBox.")]
        public virtual string[] Items
        {
            get
            {
                IListControlTarget target = VerifyListControlTarget();
                // Each read queries the target again, so the array reflects the list at the moment
                // of the call.
                return target.GetItems(false);
            }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Implementation)]
        public virtual IListControlTarget ListControlTarget
        {
            get
            {
                // Yields null when the control target is not an IListControlTarget.
                return ControlTarget as IListControlTarget;
            }
        }

        #endregion
        #region Public events

        [ExpeditorPropertyDefinition("SelectedItem", ValueSource.Property, "SelectedItem", ValueSetTechnique.Property, "SelectedItem"), 
            Category("Behavior"), MemberVisibility(MemberVisibilityLevel.BeyondSeam),
            Synchronicity(Synchronicity.Automatic)]
        public new event EventHandler SelectedIndexChanged
        {
            add
            {
                AddEventHandler(SelectedIndexChangedEvent, value,
                    () => { ListControlTarget.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged); });
            }
            remove
            {
                RemoveEventHandler(SelectedIndexChangedEvent, value,
                    () => { ListControlTarget.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged); });
            }
        }

        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        public event EventHandler Updated
        {
            add
            {
                AddEventHandler(UpdatedEvent, value,
                    () => { ListControlTarget.Updated += new EventHandler(OnUpdated); });
            }
            remove
            {
                RemoveEventHandler(UpdatedEvent, value,
                    () => { ListControlTarget.Updated -= new EventHandler(OnUpdated); });
            }
        }

        #endregion
        #region Protected event handler methods

        [Description("Occurs when the SelectedIndex property has changed.")]
        protected virtual void OnSelectedIndexChanged(object sender, EventArgs args)
        {
            // The target's sender is not passed on to subscribers.
            FireEventAsynchronously(SelectedIndexChangedEvent, args);
        }

        [Description("Occurs when the SelectedIndex property has changed.")]
        protected virtual void OnUpdated(object sender, EventArgs args)
        {
            FireEventAsynchronously(UpdatedEvent, args);
        }

        #endregion
        #region Methods

        [MemberVisibility(MemberVisibilityLevel.DefaultOn)]
        public virtual int FindItem(string wildcard)
        {
            IListControlTarget target = VerifyListControlTarget();
            // Delegates to the protected virtual overload, so a derived class that overrides it
            // changes both FindItem and SelectItem.
            return FindItem(target, wildcard);
        }

        /// <summary>
        /// This method chooses the item specified from the ComboBox.  If the item is not found
        /// the return value is false otherwise true.
        /// </summary>
        /// <param name="wildcard">Value can contain any part of the drop-down item you wish to select.</param>
        /// <returns>Returns true if the passed in value was successfully selected.</returns>
        [MemberVisibility(MemberVisibilityLevel.BeyondSeam)]
        public virtual bool SelectItem(string wildcard)
        {
            IListControlTarget target = VerifyListControlTarget();
            int index = FindItem(target, wildcard);
            // An index of -1 means no match, and in that case SelectedIndex is left unchanged.
            if (index > -1)
            {
                target.SelectedIndex = index;
                return true;
            }
            else
            {
                return false;
            }
        }

        #endregion
        #region Extended control interface

        [MemberVisibility(MemberVisibilityLevel.Implementation)]
        public virtual IListControlTarget VerifyListControlTarget()
        {
            return base.VerifyTarget() as IListControlTarget;
        }
        #endregion
        #region Virtual methods for test overrides

        // The following methods can be intercepted by test-derivations of this class
        // to facilitate testing of this class (methods declared protected rather than
        // private to facilitate their override in testing)

        /// <summary>
        /// The FindItem method will search through the contents of the drop-down proxy to find the first match with the
        /// parameter passed in.  If one is found the first index found is returned.  If no match is found a -1 is returned.
        /// </summary>
        /// <param name="target">The ListControlTarget supplying the list items</param>
        /// <param name="wildcard">The text value to search for in the drop-down.</param>
        /// <returns>Index of the element being searched for.</returns>
        protected virtual int FindItem(IListControlTarget target, string wildcard)
        {
            // The result stays -1 for an empty list or when no item matches. If the pattern
            // matches items 0 and 1, 0 is returned.
            int foundIndex = -1;

            string[] items = target.GetItems(false);
            for (int i = 0; i < items.Length; i++)
            {
                // The pattern is passed first and the item text second.
                if (Control.CompareWildcardString(wildcard, items[i]))
                {
                    foundIndex = i;
                    break;
                }
            }

            return foundIndex;
        }

        protected virtual DataTable CreateDataTable(string[] items)
        {
            // The table is named after this control. Columns added by name alone are string
            // columns, so three items give the rows ("0", first), ("1", second), ("2", third),
            // with Index stored as text.
            DataTable table = new DataTable(Name);
            table.Columns.Add("Index");
            table.Columns.Add("Text");
            if (items.Length != 0)
            {
                for (int i = 0; i < items.Length; i++)
                {
                    table.Rows.Add(new object[] { i, items[i] });
                }
            }
            return table;
        }

        #endregion
        #region Protected event handler registration

        /// <summary>
        /// As in the check box, the target is hooked only for events that already have subscribers,
        /// and the base registration runs first.
        /// </summary>
        protected override void RegisterEvents()
        {
            base.RegisterEvents();
            EventHandlerList events = Events;
            if (events[SelectedIndexChangedEvent] != null)
                ListControlTarget.SelectedIndexChanged += new EventHandler(OnSelectedIndexChanged);
            if (events[UpdatedEvent] != null)
                ListControlTarget.Updated += new EventHandler(OnUpdated);
        }

        protected override void UnregisterEvents()
        {
            base.UnregisterEvents();
            EventHandlerList events = Events;
            if (events[SelectedIndexChangedEvent] != null)
                ListControlTarget.SelectedIndexChanged -= new EventHandler(OnSelectedIndexChanged);
            if (events[UpdatedEvent] != null)
                ListControlTarget.Updated -= new EventHandler(OnUpdated);
        }

        #endregion

        /// <summary>
        /// The admitted type is IComboBoxTarget, while most members reach the target cast as
        /// IListControlTarget. Those casts yield null for a target that is not also a list control
        /// target.
        /// </summary>
        protected override Type GetAllowedTargetType()
        {
            return typeof(IComboBoxTarget);
        }

        #region Control API

        [Browsable(false)]
        public int Count
        {
            get
            {
                IComboBoxTarget target = VerifyComboBoxTarget();
                return target.Count;
            }
        }
        #endregion


        #region ComboBoxTarget API
        [MemberVisibility(MemberVisibilityLevel.Implementation)]
        public virtual IComboBoxTarget VerifyComboBoxTarget()
        {
            // Only Count goes through VerifyControlTarget. The list members use VerifyTarget
            // through VerifyListControlTarget.
            return base.VerifyControlTarget() as IComboBoxTarget;
        }
        #endregion
    }
}
