/*
 * Binds one section of an HTML table to a control and keeps a separate instance, either the
 * control itself or a clone, for each repeat of that section found on the page. Attach and
 * AttachResults both pick the instance to use, give it a key, attach the target, add it to a list
 * held by the primary control and add a row to a DataTable shared through the prototype. Detach
 * undoes this: it removes the instance from the list, clears the shared rows and detaches clones
 * and child controls. Instances are looked up by key, by index among the prototype's clones, by
 * absolute attach order, or by a filter query run against the DataTable. Key numbers come from one
 * static counter shared by every TableSection.
 */
namespace RaltaRix.Adapters.Web.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Data;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using RaltaRix;
    using RaltaRix.Adapters.Windows;
    using RaltaRix.DynamicMembers;
    using RaltaRix.Design;
    using RaltaRix.Diagnostics;
    using RaltaRix.TypeManagement;
    using Torrovio.Exceptions;
    using Torrovio.RaltaRix;
    using ControlBase = RaltaRix.Adapters.ControlBase;

    /// <summary>
    /// The four key names declared here are the same strings that GetKeyInstance(String, Object)
    /// switches on, so a name changed in only one place makes that lookup return null.
    /// </summary>
    [ProvidesTokenizedKey(QUERY_KEY, typeof(DataTableQueryKeyTokenizer), @"Type query here...", true)]
    [ProvidesSmartKey("Key", typeof(SimpleKey), true)]
    [ProvidesSmartKey(ABSOLUTE_INDEX_KEY, typeof(TableSectionCloneIndexKey), true)]
    [ProvidesSmartKey(INDEX_KEY, typeof(TableSectionCloneIndexKey))]
    [Designer("RaltaRix.Adapters.Web.Design.TableSectionControlDesigner,RaltaRix.Adapters.Web.Design", typeof(IDesigner))]
    [ToolboxBitmap(typeof(TableSection), "TableSection.bmp")]
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class TableSection : ControlBase, ICloneableControl, IComparable, IKeyProvider, ITableProvider, ITableSectionContainerControl, IHierarchyControl

    {
        #region Static fields

        private const string QUERY_KEY = "Query";
        private const string INDEX_KEY = "Index";
        /// <summary>
        /// This value is used exactly as written as a key name, both in the class attributes and in
        /// the GetKeyInstance switch, so both places must keep the same text.
        /// </summary>
        private const string ABSOLUTE_INDEX_KEY = "Absolue Index";

        #endregion

        #region Fields

        /// <summary>
        /// Set on the attached instance from the target's site during Attach and AttachResults, and
        /// both throw when the service cannot be found.
        /// </summary>
        private IWindowsProcess mProcess;
        /// <summary>
        /// Holds Key, Prototype, Clones and NextKey for this instance. It is created in the
        /// constructor and may be disposed and set to null by OnDestroyedCallback. Members that
        /// read it without a null check, such as Key and Prototype, need it to still be present.
        /// </summary>
        private CloneableControlHelper mCloneableControlHelper;
        /// <summary>
        /// Only the primary control fills this list. Every other instance reaches it through the
        /// AllTableSections property.
        /// </summary>
        private List<TableSection> mAllTableSections;
        /// <summary>
        /// Cached on first read by PrimaryControl and never refreshed afterwards.
        /// </summary>
        private TableSection mPrimaryControl;
        private ITargetContainer mTargetContainer;
        private IMatchingService mMatchingService;
        /// <summary>
        /// Static, so the counter runs across all TableSection instances and keys are unique across
        /// sections, not per section.
        /// </summary>
        private static int mNextUnassignedKey;
        /// <summary>
        /// Found by walking up the parents on the first read of ParentTable, then cached.
        /// </summary>
        private Table mParentTable;
        /// <summary>
        /// Used only on the prototype, because GetTable forwards every clone's request to the
        /// prototype.
        /// </summary>
        private DataTable mDataTable;
        /// <summary>
        /// This instance's row in the primary control's DataTable. Column 0 holds the key.
        /// </summary>
        private DataRow mDataRow;
        /// <summary>
        /// Identity object used as the key for CloneStateChanged handlers in the base event store.
        /// </summary>
        private static readonly object mCloneStateChangedEvent = new object();
        private TableSectionDynamicPropertyHelper mTableSectionDynamicPropertyHelper;
        /// <summary>
        /// The only schema state that is stored. Schema is looked up again from the parent table on
        /// every read.
        /// </summary>
        private Guid mSchemaId;
        #endregion

        #region Constructor/Destructor

        public virtual bool StaticChildren { get; } = true;
        public TableSection()
            : base()
        {
            // Each instance, prototype or clone, gets its own helper bound to itself.
            this.mCloneableControlHelper = new CloneableControlHelper(this);
        }

        protected override void Dispose(bool disposing)
        {

            // The null check is needed because OnDestroyedCallback may already have disposed the
            // helper and set it to null on a clone.
            if (disposing && this.mCloneableControlHelper != null)
            {
                this.mCloneableControlHelper.Dispose();
            }

            base.Dispose(disposing);
        }

        #endregion

        #region Method

        [MemberVisibility(MemberVisibilityLevel.Local)]
        public void RegisterChildTableSection(TableSection childTableSection)
        {
            // Registration is passed to the dynamic property helper, which keeps the child
            // sections known to this section's dynamic members.
            this.TableSectionDynamicPropertyHelper.RegisterChildTableSection(childTableSection);
        }

        [MemberVisibility(MemberVisibilityLevel.Local)]
        public void UnregisterChildTableSection(TableSection childTableSection)
        {
            this.TableSectionDynamicPropertyHelper.UnregisterChildTableSection(childTableSection);
        }

        [MemberVisibility(MemberVisibilityLevel.Local)]
        public void ChildTableSectionNameChanged(TableSection childTableSection)
        {
            this.TableSectionDynamicPropertyHelper.UpdateChildTableSectionName(childTableSection);
        }

        [MemberVisibility(MemberVisibilityLevel.Local)]
        public override Object GetPropertyValue(String propertyName, String sourceString)
        {
            Object returnValue;

            // The helper answers only when this section is attached and it handles the property
            // for the current targets. Otherwise the base lookup is used, including when Target is
            // not a TableSectionTarget.
            if (this.TableSectionTarget != null && this.TableSectionDynamicPropertyHelper.GetPropertyValue(propertyName, sourceString, this.TableSectionTarget.Targets, out returnValue))  
            {
                return returnValue;
            }
            return base.GetPropertyValue(propertyName, sourceString);
        }

        #endregion

        #region Properties

        #region Internal

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        public override bool CanMatch
        {
            // Always true, so AttachResults treats every TableSection child with a matching schema
            // id as able to take results.
            get { return true; }
        }

        #endregion

        #region Public

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        public TableSchemaSection Schema
        {
            get
            {
                var parentTable = this.ParentTable;
                // Returns null when no ancestor is a Table, or when the stored id does not resolve
                // to a TableSchemaSection in that table's schema.
                return parentTable == null ? null : parentTable.Schema.GetPartById(this.mSchemaId) as TableSchemaSection;
            }
            set
            {
                // Only the Id is kept, so value must not be null. A later get looks the section up
                // again from the parent table.
                this.mSchemaId = value.Id;
            }
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        public Guid SchemaId
        {
            // This is the serialized form of the schema link, since Schema is hidden from designer
            // serialization.
            get { return this.mSchemaId; }
            set { this.mSchemaId = value; }
        }

        [Browsable(false)]
        public override String Name
        {
            get { return base.Name; }
            set
            {
                base.Name = value;

                // In design mode the schema part's name is kept equal to the control name, and the
                // parent is told of the change. The parent must implement
                // ITableSectionContainerControl, or the cast throws.
                if (DesignMode)
                {
                    if (this.Schema != null && this.Schema.Name != base.Name)
                        this.Schema.Name = base.Name;

                    ((ITableSectionContainerControl)Parent).ChildTableSectionNameChanged(this);
                }
            }
        }

        #endregion

        #endregion

        #region Methods

        #region Internal

        [MemberVisibility(MemberVisibilityLevel.Local)]
        public override bool Attach(ITarget target)
        {
            // The instance is chosen in this order. The first target goes to this control. A
            // control queued in the prototype's NextKey is used once and then cleared. Otherwise a
            // new clone is created and the clone-state event is raised. For example, the third
            // section target with no NextKey queued produces a second clone. Targets of any other
            // type return false and change nothing.
            TableSectionTarget tableSectionTarget = target as TableSectionTarget;
            if (tableSectionTarget != null)
            {
                TableSection attachedControl;
                if (this.Target == null)
                    attachedControl = this;
                else if (Prototype.NextKey != null)
                {
                    attachedControl = Prototype.NextKey as TableSection;
                    Prototype.NextKey = null;
                }
                else
                {
                    attachedControl = (TableSection)CloneHelper.CreateClone();
                    this.FireCloneStateChangedEvent(false);
                }

                if (attachedControl == null)
                    throw new BaseApplicationException("TableSectionTarget.Attach failed because control to attach to was not assigned.");

                /* Must assign a key to the control before attaching the target, because
                 * attaching the target can automatically cause the event handlers to be attached, specifically
                 * the created event, which will allow us to keep track of the Clones we create. */
                attachedControl.AssignControlKey();
                // Attaching the target here can raise Created through attached handlers, so
                // AssignControlKey on the line above must run first.
                attachedControl.AttachTarget(target);

                // Position in this shared list is attach order, and AbsoluteIndex and the
                // absolute-index key read it.
                this.AllTableSections.Add(attachedControl);

                // The data row is built only at run time. It reads the text of the cells in the
                // target's DataCellTargets.
                if (!this.DesignMode)
                    attachedControl.CreateDataTableRow();

                // Child cells are attached by schema id, and other children are matched against
                // the target.
                attachedControl.AttachControls(target);

                attachedControl.OnCreated(EventArgs.Empty);
                // The service check runs only after the instance is already in AllTableSections
                // and has raised Created.
                attachedControl.mProcess = target.Site.GetService(typeof(IWindowsProcess)) as IWindowsProcess;
                if (attachedControl.mProcess == null)
                    throw new ServiceNotAvailableException(typeof(IWindowsProcess));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Walks a flat results list starting at index. Each entry is a schema id string followed
        /// by that part's data: one element for a row or a cell, or two row indexes and nested
        /// entries for a section. For example, [row id, element, cell id, element, foreign section
        /// id] creates a row target, attaches the matching TableCell, and stops at index 4 for the
        /// caller.
        /// </summary>
        private void AttachResults(TableSection parent, TableSectionTarget target, HtmlTableElement table,
            HtmlElementCollection row, TableSchema schema, TableSchemaSection schemaSection, List<Object> results, ref int index)
        {
            HtmlTableRowElement rowTarget = null;
            var rows = table.Rows;

            while (index < results.Count)
            {
                // results[index] must be a Guid string. Any other value throws
                // InvalidCastException or FormatException.
                var schemaId = new Guid((string)results[index++]);
                var schemaPart = schema.GetPartById(schemaId);

                if (schemaPart is TableSchemaRow)
                {
                    if (schemaPart.ParentSchemaPartId != schemaSection.Id)
                    {
                        // The id belongs to a row of another section, so index is moved back to
                        // leave it for the enclosing call to read.
                        index--;
                        break;
                    }

                    var startId = (mshtml.IHTMLElement)results[index++];
                    // The raw element is wrapped by the table's document, and the wrapper is
                    // recorded as one of this section's targets.
                    rowTarget = (HtmlTableRowElement)table.Document.CreateElement(startId);
                    rowTarget.RowSchema = (TableSchemaRow)schemaPart;
                    target.Targets.Add(rowTarget);
                }
                else
                {
                    if (schemaPart is TableSchemaSection)
                    {
                        // A nested section that does not belong to this section ends the walk in
                        // the same way, with index moved back.
                        if (schemaPart.ParentSchemaPartId != schemaSection.Id)
                        {
                            index--;
                            break;
                        }

                        var schemaPartSection = (TableSchemaSection)schemaPart;
                        // Recorded after the id is consumed. If no child moves index forward, the
                        // section's two row indexes are still unread.
                        var sectionIndex = index;

                        // Only the first child TableSection with this schema id is used. Its
                        // public AttachResults reads the row indexes and the section's nested
                        // entries.
                        foreach (var control in parent.Controls)
                        {
                            var tableSection = control as TableSection;

                            if (tableSection != null
                                && tableSection.SchemaId == schemaId
                                && tableSection.CanMatch)
                            {

                                tableSection.AttachResults(table, rows, target, schema, schemaPartSection, results, ref index);

                                // A child that still has no target adds nothing to this section's
                                // targets.
                                if (tableSection.Target == null)
                                    break;

                                // Adds the child's Target to this section's targets so that the
                                // matching loop at the end also covers it.
                                target.Targets.Add(tableSection.Target);
                                break;
                            }
                        }

                        // no section took the results: step over the section's first and last row index
                        if (index == sectionIndex)
                            index += 2;
                    }
                    else
                    {
                        // The element is read even when no TableCell matches, so index stays
                        // aligned with the next entry.
                        var startId = (mshtml.IHTMLElement)results[index++];
                        foreach (var control in parent.Controls)
                        {
                            var tableCell = control as TableCell;

                            if (tableCell != null
                                && tableCell.CellSchemaId == schemaId
                                && tableCell.CanMatch)
                            {
                                // Only the first matching TableCell is attached. Each cell entry
                                // attaches at most one control.
                                var cell = (HtmlTableCellElement)table.Document.CreateElement(startId);

                                cell.CellSchema = (TableSchemaCell)schemaPart;

                                tableCell.AttachInternal(cell);

                                // Data cells are collected on the section's target so that
                                // CreateDataTableRow can copy their text into the DataTable.
                                if (schemaPart is TableSchemaDataCell)
                                    ((TableSectionTarget)parent.Target).DataCellTargets.Add(cell);

                                break;
                            }
                        }
                    }
                }
            }

            // Attach all other matching controls.
            foreach (IControl control in parent.Controls)
            {
                // Children other than cells and sections are matched against every HtmlElement
                // target collected above, including row targets.
                if (control.CanMatch && !(control is TableCell) && !(control is TableSection))
                    foreach (var t in target.Targets)
                        if (t is HtmlElement)
                            this.MatchingService.MatchControl(control, (HtmlElement)t, false);
            }
        }

        /// <summary>
        /// Attaches a table section that was pulled from results.
        /// </summary>
        /// <param name="table">The table that holds the table section.</param>
        /// <param name="rows">The rows of the table.</param>
        /// <param name="parentTarget">The parent target of this table section target, if any.</param>
        /// <param name="schema">The schema of the table.</param>
        /// <param name="schemaSection">The schema of this table section.</param>
        /// <param name="results">The results to attach.</param>
        /// <param name="index">The current index in the results collection.</param>
        [MemberVisibility(MemberVisibilityLevel.Local)]
        public void AttachResults(HtmlTableElement table, HtmlElementCollection rows, ITarget parentTarget, TableSchema schema,
            TableSchemaSection schemaSection, List<Object> results, ref int index)
        {
            // Reads the two row indexes that follow the section's id, builds a TableSectionTarget
            // through the table's target container, and registers it with the table. It then picks
            // an instance the same way Attach does and walks the section's nested entries into it.
            // Unlike Attach, the first attachment also raises the clone-state event.
            var startRowIndex = (int)results[index++];
            var lastRowIndex = (int)results[index++];
            // The cast requires the container to return a TableSectionTarget for this type.
            var target = (TableSectionTarget)table.TargetContainer.CreateTarget(typeof(TableSectionTarget));

            target.Initialize(table, startRowIndex, parentTarget, schemaSection);
            target.LastRowIndex = lastRowIndex;

            table.TableSectionTargets.Add(target);

            TableSection attachedControl;

            if (this.Target == null)
            {
                attachedControl = this;
                this.FireCloneStateChangedEvent(false);
            }
            else
            {
                // A control queued in the prototype's NextKey is used once and then cleared.
                // Otherwise a fresh clone is made.
                if (Prototype.NextKey != null)
                {
                    attachedControl = Prototype.NextKey as TableSection;
                    Prototype.NextKey = null;
                }
                else
                {
                    attachedControl = (TableSection)CloneHelper.CreateClone();
                    FireCloneStateChangedEvent(false);
                }
            }

            if (attachedControl == null)
                throw new BaseApplicationException("TableSectionTarget.Attach failed because control to attach to was not assigned.");

            /* Assign target first so that we get attached for each target if its a header/footer */
            attachedControl.AssignControlKey();
            // The target is attached before the results walk, because the walk adds data cells to
            // attachedControl.Target.
            attachedControl.AttachTarget(target);

            this.AllTableSections.Add(attachedControl);

            // The walk must come before CreateDataTableRow, because it fills the DataCellTargets
            // that the row copies.
            this.AttachResults(attachedControl, target, table, rows, schema, schemaSection, results, ref index);

            if (!DesignMode)
                attachedControl.CreateDataTableRow();

            attachedControl.OnCreated(EventArgs.Empty);

            // As in Attach, the process service is checked only after the instance is listed and
            // has raised Created.
            attachedControl.mProcess = target.Site.GetService(typeof(IWindowsProcess)) as IWindowsProcess;
            if (attachedControl.mProcess == null)
                throw new ServiceNotAvailableException(typeof(IWindowsProcess));
        }

        [MemberVisibility(MemberVisibilityLevel.Local)]
        public IControl GetParentHtmlTableElement(IControl control)
        {
            // The search starts at the control's parent, so the control itself is never returned.
            // It returns null when no ancestor has an HtmlTableElement target.
            if (control.Parent == null)
                return null;

            if (control.Parent.Target is HtmlTableElement)
                return control.Parent;

            return GetParentHtmlTableElement(control.Parent);
        }

        public override void Detach()
        {
            //Get reference to HTMLTableElement and set up forwarding.

            IControl htmlTableElementRef = GetParentHtmlTableElement(this);

            // Takes the enclosing table control's object explorer forwarding before this section
            // is detached.
            if (htmlTableElementRef != null)
                this.ForwardObjectExplorerEvent = htmlTableElementRef.ForwardObjectExplorerEvent;

            if (this.IsCreated || this.Target != null)
            {
                // Only instances that were created or attached are removed from the shared list.
                this.AllTableSections.Remove(this);
                if (this.mDataRow != null)
                {
                    // Rows.Clear empties the whole shared table, not just this row. Rows of other
                    // instances then report Detached, so their own Detach skips the clear.
                    if (this.mDataRow.RowState != DataRowState.Deleted && this.mDataRow.RowState != DataRowState.Detached)
                    {
                        Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, (IComponent)null, "Clearing DataTable for table section : " + this.Name);
                        this.mDataRow.Table.Rows.Clear();
                    }
                    this.mDataRow = null;
                }
            }

            // Clones are detached only while the parent has no target. A snapshot array is
            // iterated so that changes to Clones during Detach do not break the loop.
            if (this.Parent != null && this.Parent.Target == null && this.Clones != null)
            {
                var tableSections = this.Clones.ToArray();
                foreach (var tableSection in tableSections)
                {
                    try
                    {
                        tableSection.Detach();
                    }
                    catch (NullReferenceException)
                    {
                        // A NullReferenceException from one clone is traced, and the remaining
                        // clones are still detached.
                        Diagnostic.TraceError(TraceCategory.WEB, "TableSection.Detach() NullReferenceException detaching [" + tableSection?.Name + "]. Continue detaching.");
                    }
                }
            }

            // Base Detach runs last, after the list, data row and clones have been handled.
            base.Detach();
        }

        protected override void DetachControls()
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, this, $"TableSection[{GetHashCode()}].DetachControls() Enter - Clones.Count=[{Prototype?.Clones?.Count}]");
            //Detach child controls
            if (this.Controls != null)
            {
                // For each child, the clones of that child are detached before the child itself.
                // Snapshots keep the loops stable while the collections change.
                var controls = Controls.ToArray();
                foreach (var control in controls)
                {
                    try
                    {
                        //Detach clones of child controls.
                        var clonable = control as ICloneableControl;
                        if (clonable != null && clonable.Clones != null)
                        {
                            var cloneControls = clonable.Clones.ToArray();
                            foreach (var cloneControl in cloneControls)
                                cloneControl.Detach();
                        }

                        control.Detach();
                    }
                    catch (NullReferenceException)
                    {
                        // A failure on one child is traced and the loop goes on, so one bad child
                        // does not leave the others attached.
                        Diagnostic.TraceError(TraceCategory.WEB, "TableSection.DetachControls() NullReferenceException detaching [" + control?.Name + "]. Continue detaching.");
                    }
                }
            }

            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, this, $"TableSection[{GetHashCode()}].DetachControls() Enter - Clones.Count=[{Prototype?.Clones?.Count}]");
        }


        #endregion

        #region Public
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        [Browsable(false)]
        [ExtendedMetadata(true)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        public string TableSchema
        {
            // Built fresh on each read as the XML schema of an empty table for the current Schema.
            // Assignments to this property are ignored.
            get
            {
                var schemaStream = new StringWriter();
                this.CreateEmptyDataTable().WriteXmlSchema(schemaStream);
                return schemaStream.ToString();
            }
            set
            {

            }
        }

        [Description("Returns the DataTable that contains information from data cells within the table section.")]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        public DataTable GetTable()
        {
            // Clones forward to the prototype, so all instances of one section share a single
            // DataTable. It is created on first use.
            if (this != this.TableSectionPrototype)
                return this.TableSectionPrototype.GetTable();

            if (this.mDataTable == null)
                this.mDataTable = this.CreateEmptyDataTable();
            return this.mDataTable;
        }

        #endregion

        #region NonPublic

        private DataTable CreateEmptyDataTable()
        {
            // Columns are laid out in this order: the key column first, then each data cell of
            // each schema row in layout order, then a parent-key column only when nested. For
            // example, section "Order" with data cells Id and Total inside another section gives
            // Order_Key, Id, Total, Order_ParentKey. With no schema the table has no columns, and
            // duplicate cell names make Columns.Add throw.
            var dataTable = new DataTable(Name);

            if (Schema == null)
                return dataTable;

            dataTable.Columns.Add(Name + "_Key");

            /* Add columns for each data cell in the schema */
            foreach (var part in Schema.Layout)
                if (part is TableSchemaRow)
                    foreach (var cell in ((TableSchemaRow)part).DataCells)
                        dataTable.Columns.Add(cell.Name);

            if (Parent is TableSection)
                dataTable.Columns.Add(Name + "_ParentKey");

            return dataTable;
        }

        protected void CreateDataTableRow()
        {
            var tableSectionTarget = TableSectionTarget;

            // The row goes into the primary control's table, and the key goes in column 0. The
            // instance must already have a TableSectionTarget, and every data cell name must match
            // a column.
            this.mDataRow = this.PrimaryControl.GetTable().Rows.Add();
            this.mDataRow[0] = Key;

            for (var n = 0; n < tableSectionTarget.DataCellTargets.Count; n++)
            {
                var cellTarget = tableSectionTarget.DataCellTargets[n];
                this.mDataRow[cellTarget.CellSchema.Name] = cellTarget.InnerText;
            }

            if (tableSectionTarget.Parent is TableSectionTarget)
            {
                var parentControl = (TableSection)tableSectionTarget.Parent.Control;
                // Writes the parent key to the last column, which matches the parent-key column
                // added by CreateEmptyDataTable when the section is nested.
                this.mDataRow[this.mDataRow.Table.Columns.Count - 1] = parentControl.Key;
            }
        }

        protected TableSectionTarget TableSectionTarget
        {
            get { return Target as TableSectionTarget; }
        }

        private TableSection TableSectionPrototype
        {
            get
            {
                // A control with no prototype is its own prototype.
                return this.Prototype != null ? this.Prototype as TableSection : this;
            }
        }

        private TableSection PrimaryControl
        {
            get
            {
                // The attached target's schema is preferred over the control's own schema. The
                // schema part's Control becomes the owner of the shared list and table.
                if (this.mPrimaryControl == null)
                    this.mPrimaryControl = (this.TableSectionTarget != null ? this.TableSectionTarget.Schema : this.Schema).Control;
                return this.mPrimaryControl;
            }
        }



        protected override void OnCreated(EventArgs args)
        {
            // The key is assigned only if none is set yet. Attach has usually assigned it already.
            AssignControlKey();
            base.OnCreated(args);
        }

        protected override void OnDestroyed(ControlDestroyedEventArgs args)
        {
            // The prototype is notified with destroyed set to true, which reports this instance as
            // unmatched. If the target was created, Destroyed is raised asynchronously and the
            // callback runs afterwards. Otherwise the callback runs at once.
            this.ResetCreatedState();
            this.FireCloneStateChangedEvent(true);

            if (args.TargetIsCreated)
                this.FireEventAsynchronously(ControlBase.DestroyedEvent, args, new Action<Task>(OnDestroyedCallback));
            else
                OnDestroyedCallback();
        }

        /// <summary>
        /// OnDestroyed callback.
        /// </summary>
        /// <param name="ar"></param>
        protected void OnDestroyedCallback(IAsyncResult ar)
        {
            this.OnDestroyedCallback();
        }

        public void OnDestroyedCallback()
        {
            try
            {
                // Only clones give up their helper. The prototype keeps its helper so that Clones,
                // Key and Prototype stay usable. The field is cleared before Dispose so that
                // Dispose(bool) does not dispose it a second time.
                if (this.mCloneableControlHelper != null
                    && !this.mCloneableControlHelper.IsPrototype)
                {
                    Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, Adapter, this, "TableSection.OnDestroyedCallback - Disposing Clone Helper.");
                    var cHelper = this.mCloneableControlHelper;
                    this.mCloneableControlHelper = null;
                    cHelper.Dispose();
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // On thread-pool threads the failure is only traced. Elsewhere it is
                    // published. Any failure while reporting is swallowed.
                    if (Thread.CurrentThread.IsThreadPoolThread)
                        Diagnostic.TraceError(TraceCategory.ADAPTERS, "TableSection.OnDestroyedCallBack() Exception handling the callback.");
                    else
                        Diagnostic.PublishException(TraceCategory.ADAPTERS, ex);
                }
                catch (Exception)
                {
                }
            }
        }

        protected virtual CloneableControlHelper CloneHelper
        {
            get { return this.mCloneableControlHelper; }
        }

        private List<TableSection> AllTableSections
        {
            get
            {
                // Every non-primary instance uses the primary control's list, so counts and
                // indexes cover all instances of the section.
                if (this != this.PrimaryControl)
                    return this.PrimaryControl.AllTableSections;

                if (this.mAllTableSections == null)
                    this.mAllTableSections = new List<TableSection>();
                return this.mAllTableSections;
            }
        }

        private IComponent GetInstanceByAbsoluteIndex(int index)
        {
            // With an empty list this control itself is returned. Otherwise the index is used
            // directly, so an index outside 0..Count-1 throws ArgumentOutOfRangeException.
            return this.AllTableSections.Count > 0 ? this.AllTableSections[index] as IComponent : this;
        }

        private IComponent GetInstanceByIndex(int index)
        {
            // Index 0 is the prototype, and 1..Clones.Count map to Clones[index-1]. With two
            // clones, index 2 gives Clones[1] and index 3 gives null.
            if (index == 0)
                return Prototype;

            if (index > 0 && index <= Prototype.Clones.Count)
                return Prototype.Clones[index - 1] as IComponent;

            return null;
        }

        private IComponent GetInstanceByQuery(TokenizedKeyInfo tokenizedKeyInfo)
        {
            // Runs the query as a DataTable filter and takes the key of the first matching row.
            // With no match the key is empty, and the lookup is made with that key.
            var dataTable = GetTable();
            var query = BuildQueryString(tokenizedKeyInfo);
            var key = GetKeyUsingQuery(dataTable, query);

            return GetInstanceByKey(key);
        }

        private static string GetKeyUsingQuery(DataTable dataTable, string query)
        {
            var rows = dataTable.Select(query);
            // Column 0 is the _Key column written by CreateDataTableRow.
            return rows.Length == 0 ? String.Empty : rows[0][0].ToString();
        }

        private static string BuildQueryString(TokenizedKeyInfo tokenizedKeyInfo)
        {
            // Each token in the filter text is replaced, in the order set by the tokenizer, by its
            // value in single quotes with embedded quotes doubled, and a null value becomes ''.
            // For example, token @n with value it's in "Name = @n" gives "Name = 'it''s'".
            var orderedTokens = DataTableQueryKeyTokenizer.OrderTokensForReplacement(tokenizedKeyInfo.Tokens);
            var tokenKeyValueDictionary = GetTokenKeyValueDictionary(tokenizedKeyInfo);

            string query = tokenizedKeyInfo.FilterText;
            foreach (string token in orderedTokens)
                query = query.Replace(token, "'" + (tokenKeyValueDictionary[token] ?? String.Empty).Replace("'", "''") + "'");

            return query;
        }

        private static IDictionary<string, string> GetTokenKeyValueDictionary(TokenizedKeyInfo tokenizedKeyInfo)
        {
            // Tokens and TokenValues are paired by position. A repeated token makes Add throw, and
            // TokenValues must be at least as long as Tokens.
            var tokenKeyValueDictionary = new SortedDictionary<string, string>();

            for (int i = 0; i < tokenizedKeyInfo.Tokens.Length; i++)
            {
                var token = tokenizedKeyInfo.Tokens[i];
                var value = tokenizedKeyInfo.TokenValues[i];
                tokenKeyValueDictionary.Add(token, value);
            }

            return tokenKeyValueDictionary;
        }

        private IComponent GetInstanceByKey(string key)
        {
            var simpleKey = new SimpleKey { Value = key };
            return GetInstanceBySimpleKey(simpleKey);
        }

        private IComponent GetInstanceBySimpleKey(SimpleKey simpleKey)
        {
            // The unique id of this control selects its clone family in the key manager, and the
            // key value then selects the instance within it.
            var cloneKey = ClonedInstanceSite.GetUniqueId(this);
            var keyedInstance = CloneHelper.ControlKeyManager.GetControl(cloneKey, simpleKey.Value);

            return keyedInstance;
        }

        protected override void AttachControls(ITarget target)
        {
            var targetTable = target as TableSectionTarget;
            if (targetTable != null)
            {
                // Data cells and match cells are attached by schema id first. The remaining
                // children are then matched against the target as a whole.
                AttachChildCellControls(targetTable.DataCellTargets);
                AttachChildCellControls(targetTable.MatchCellTargets);

                // Match all other table controls.
                var controls = this.GetChildControlsToMatch();
                this.MatchingService.MatchControls(controls, target as ITargetProvider, false);
            }
        }

        private void AttachChildCellControls(IEnumerable<HtmlTableCellElement> cells)
        {
            foreach (var cell in cells)
            {
                // Cells with no schema, or already attached, are skipped. Every TableCell with the
                // matching schema id is attached, not only the first one.
                if (cell.CellSchema != null && !cell.IsAttached)
                {
                    foreach (var control in Controls)
                    {
                        var tableCell = control as TableCell;
                        if (tableCell != null && tableCell.CellSchemaId == cell.CellSchema.Id)
                            tableCell.Attach(cell);
                    }
                }
            }
        }

        private ICollection<IControl> GetChildControlsToMatch()
        {
            var controls = new List<IControl>();

            foreach (IControl control in Controls)
            {
                var tableCell = control as TableCell;
                // Non-cell controls, and cells with an empty schema id, go through general
                // matching because they cannot be paired by schema.
                if (tableCell == null || tableCell.CellSchemaId == Guid.Empty)
                    controls.Add(control);
            }

            return controls;
        }

        private void AssignControlKey()
        {
            // Assign key now.
            if (Key == null)
            {
                var key = mNextUnassignedKey++;
                Key = key.ToString();
            }
        }

        private Table ParentTable
        {
            get
            {
                // Only a found table is cached. While no ancestor is a Table, every read walks the
                // parents again.
                if (mParentTable == null)
                    for (IControl parent = Parent; parent != null; parent = parent.Parent)
                    {
                        mParentTable = parent as Table;
                        if (mParentTable != null)
                            break;
                    }
                return mParentTable;
            }
        }

        private TableSectionDynamicPropertyHelper TableSectionDynamicPropertyHelper
        {
            get
            {
                // Created on first use from this control's dynamic members.
                if (this.mTableSectionDynamicPropertyHelper == null)
                    this.mTableSectionDynamicPropertyHelper = new TableSectionDynamicPropertyHelper(DynamicMembers);
                return this.mTableSectionDynamicPropertyHelper;
            }
        }

        protected virtual IMatchingService MatchingService
        {
            get
            {
                if (this.mMatchingService == null)
                {
                    // The service is cached after the first successful lookup. If the site lacks
                    // it, this throws and nothing is cached.
                    this.mMatchingService = Site.GetService(typeof(IMatchingService)) as IMatchingService;
                    if (this.mMatchingService == null)
                        throw new BaseApplicationException("Could not retrieve IMatchingService.");
                }
                return this.mMatchingService;
            }
        }

        protected virtual ITargetContainer TargetContainer
        {
            get
            {
                if (this.mTargetContainer == null)
                {
                    // Looked up and cached the same way as MatchingService, and it throws when the
                    // site does not provide the service.
                    this.mTargetContainer = Site.GetService(typeof(ITargetContainer)) as ITargetContainer;
                    if (this.mTargetContainer == null)
                        throw new BaseApplicationException("Could not retrieve ITargetContainer.");
                }
                return this.mTargetContainer;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Category("Data")]
        [Description(@"Unique key for this table section.")]
        public String Key
        {
            // Stored in the clone helper, so each instance has its own key.
            get { return CloneHelper.Key; }
            set { CloneHelper.Key = value; }
        }

        [ContextlessAttribute(true)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Browsable(false)]
        [Description("Total number of all instances of this table section.")]
        public Int32 AbsoluteCount
        {
            // Counts every attached instance in the shared list, which can differ from Count, the
            // prototype plus its clones.
            get { return this.AllTableSections.Count; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        [Browsable(false)]
        public Int32 Count
        {
            // The prototype is counted along with its clones. Three clones give 4.
            get { return this.Prototype.Clones.Count + 1; }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Browsable(false)]
        [Description("Index of this table section among all instances of this table section.")]
        public Int32 AbsoluteIndex
        {
            // Returns -1 when this instance is not in the shared list, as List.IndexOf does.
            get { return this.AllTableSections.IndexOf(this); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Public)]
        [Browsable(false)]
        [Description("Index of this table section within it's parent target.")]
        public Int32 Index
        {
            // The prototype is 0 and a clone is its position plus one. An instance missing from
            // Clones also gets 0, because IndexOf returns -1.
            get { return this == this.Prototype ? 0 : (this.Prototype.Clones.IndexOf(this) + 1); }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        [Browsable(false)]
        public virtual ControlList Clones
        {
            get
            {
                // Null once OnDestroyedCallback has released the helper on a clone.
                return CloneHelper != null ? this.CloneHelper.Clones : null;
            }
        }

        [Description(@"Gets or sets the unique key that will be assigned to the next clone of this control.")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public ICloneableControl NextKey
        {
            get { return CloneHelper.NextKey; }
            set { CloneHelper.NextKey = value; }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        [Browsable(false)]
        public virtual ICloneableControl Prototype
        {
            get { return CloneHelper.Prototype; }
            set { CloneHelper.Prototype = value; }
        }

        [MemberVisibility(MemberVisibilityLevel.Local)]
        [Description(@"Gets the unique Key instance for Control")]
        public IComponent GetKeyInstance(Key key)
        {
            // A TableSectionCloneIndexKey always goes to the plain index lookup, never the
            // absolute one. Key types that are not handled here return null.
            if (key is SimpleKey)
                return GetKeyInstance("Key", key);

            if (key is TableSectionCloneIndexKey)
                return GetKeyInstance(INDEX_KEY, key);

            return key is TokenizedKeyInfo ? GetKeyInstance(QUERY_KEY, key) : null;
        }

        [MemberVisibility(MemberVisibilityLevel.Local)]
        [Description(@"Gets the unique Key instance for Control")]
        public IComponent GetKeyInstance(String name, Object key)
        {
            IComponent keyedInstance = null;

            // Unknown names return null. The two index names and "Key" throw when the key object
            // has the wrong type.
            switch (name)
            {
                case INDEX_KEY:
                    var keyIndexKey = key as TableSectionCloneIndexKey;
                    if (keyIndexKey == null)
                        throw new BaseApplicationException("Key is not of the correct type (TableSectionCloneIndexKey) for the specified key name.");
                    keyedInstance = GetInstanceByIndex(keyIndexKey.Index);
                    break;
                case ABSOLUTE_INDEX_KEY:
                    var absoluteKeyIndexKey = key as TableSectionCloneIndexKey;
                    if (absoluteKeyIndexKey == null)
                        throw new BaseApplicationException("Key is not of the correct type (TableSectionCloneIndexKey) for the specified key name.");
                    keyedInstance = GetInstanceByAbsoluteIndex(absoluteKeyIndexKey.Index);
                    break;
                case "Key":
                    var simpleKey = key as SimpleKey;
                    if (simpleKey == null)
                        throw new BaseApplicationException("Key is not of the correct type (SimpleKey) for the specified key name.");
                    keyedInstance = GetInstanceBySimpleKey(simpleKey);
                    break;
                case QUERY_KEY:
                    keyedInstance = GetInstanceByQuery(key as TokenizedKeyInfo);
                    break;
            }

            return keyedInstance;

        }

        [Synchronicity(Synchronicity.UIThread)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        public event EventHandler<CloneStateChangedEventArgs> CloneStateChanged
        {
            // Handlers are stored in the base event list under the static key object.
            add { AddEventHandler(mCloneStateChangedEvent, value); }
            remove { RemoveEventHandler(mCloneStateChangedEvent, value); }
        }

        [MemberVisibility(MemberVisibilityLevel.Local)]
        public void FireCloneStateChangedEvent(bool controlDestroyed = false, bool lastCloneRemoved = false)
        {
            // The prototype raises the event asynchronously, and a clone forwards it to its
            // prototype, so subscribers need only listen on the prototype. The matching status
            // service is then told of this instance. Matched reads Schema.Layout, so Schema must
            // resolve when controlDestroyed is false.
            if (CloneHelper != null)
            {
                if (CloneHelper.IsPrototype)
                    FireEventAsynchronously(mCloneStateChangedEvent, new CloneStateChangedEventArgs(ForwardObjectExplorerEvent));
                else
                    Prototype.FireCloneStateChangedEvent(false, false);

                if (controlDestroyed)
                    this.MatchingStatusService?.UnMatched(this);

                else
                    this.MatchingStatusService?.Matched(this, this.Schema.Layout.Count);

            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        [Browsable(false)]
        [ExtendedMetadata(true)]
        public bool UseKeys
        {
            // Always true. Assigned values are ignored.
            get { return true; }
            set { }
        }

        [MemberVisibility(MemberVisibilityLevel.Local)]
        [Browsable(false)]
        [ExtendedMetadata(true)]
        public UseKeysOrQuery UseKeysOrQuery
        {
            // Always UseKeys. Assigned values are ignored.
            get { return UseKeysOrQuery.UseKeys; }
            set { }
        }

        [Browsable(false)]
        [MemberVisibility(MemberVisibilityLevel.Local)]
        public bool CanExecuteQuery { get { return false; } }

        #region IKeyProvider Members

        [ContextlessAttribute(true)]
        [MemberVisibility(MemberVisibilityLevel.Protected)]
        public CloneCollection GetClones()
        {
            // Copies the clones into a new array, so the returned collection does not change as
            // clones come and go. Clones must not be null.
            var components = new IComponent[Clones.Count];
            Clones.CopyTo(components, 0);
            return new CloneCollection(components, this);
        }
        #endregion

        #region IDetachable Members

        public void DetachTargetsFromClones()
        {
        }

        #endregion

        #region IComparable Members

        [MemberVisibility(MemberVisibilityLevel.Local)]
        public int CompareTo(Object obj)
        {
            // Every comparison returns 0, so all instances compare as equal.
            return 0;
        }

        #endregion

        #region IHierarchyControl Members

        [Browsable(false)]
        [DefaultValue(false)]
        public virtual bool IsContainer { get { return false; } set { } }

        [Browsable(false)]
        public virtual bool CanModifyIsContainer { get { return false; } }

        #endregion
        #endregion

        #endregion
    }
}
