/*
 * Brings the designer controls of a table in line with a new TableSchema. UpdateControls snapshots
 * the current and new schemas as Id-to-part maps, installs the new schema, and then walks the maps
 * in a fixed order. It creates controls for added sections and cells, reparents moved ones,
 * destroys deleted ones, and finally reconciles names. Every change to a Controls collection is
 * bracketed by IComponentChangeService notifications so the designer learns of it. Services come
 * lazily from the table adapter's service container and are cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.ComponentModel;
using System.Diagnostics;
using Torrovio.RaltaRix.Services;
using Torrovio.Exceptions;
using Torrovio.RaltaRix;
using RaltaRix.Design;
using RaltaRix.Adapters.Web.Controls;

namespace RaltaRix.Adapters.Web.Design.TableDesign
{
    public sealed partial class TableSchemaControlManager
    {
        /// <summary>
        /// The table control being kept in step. It is also the fallback parent when a part has no
        /// section above it.
        /// </summary>
        private RaltaRix.Adapters.Web.Controls.Table mTable;
        private TableMatchCache mMatchingCache;
        private IComponentChangeService mComponentChangeService;
        private IDesignerHost mHost;
        private INamingService mNamingService;
        private IServiceProvider mServiceProvider;
        private RaltaRix.Adapters.Design.ITargetDesignerContainer mTargetDesignerContainer;
        /// <summary>
        /// Id-to-part maps for the schema being applied and for the one it replaces. UpdateControls
        /// fills both, and they must exist before HasBeenAdded, HasBeenDeleted or HasBeenMoved run.
        /// </summary>
        private Dictionary<Guid, ITableSchemaPart> mNewSchemaIdPartMap;
        private Dictionary<Guid, ITableSchemaPart> mOldSchemaIdPartMap;

        public TableSchemaControlManager(RaltaRix.Adapters.Web.Controls.Table table, TableMatchCache matchingCache)
        {
            mTable = table;
            mMatchingCache = matchingCache;
            // The properties at the end of the class resolve services from this provider on first
            // use.
            mServiceProvider = mTable.Adapter.ServiceContainer;
        }

        public void UpdateControls(TableSchema schema)
        {
            // The old map must be built before ApplyUpdatedSchema replaces mTable.Schema. If it
            // were taken afterwards, it would describe the new schema and every part would look
            // unchanged.
            mOldSchemaIdPartMap = mTable.Schema.GenerateSchemaIdPartMap(false);
            mNewSchemaIdPartMap = schema.GenerateSchemaIdPartMap(false);
            ApplyUpdatedSchema(schema);
        }

        private void ApplyUpdatedSchema(TableSchema schema)
        {
            // The steps below run in a required order. Creation comes before moves, so a part
            // moved into a new section finds that section's control. Moves come before deletes, so
            // parts leaving a removed section are already rehomed when it is destroyed.
            mTable.Schema = schema;

            // CreateControls - Goes through new schema in sequence order and creates/Reparents controls.
            CreateControls(schema, mTable);

            // MoveControls - Goes through each new table schema cell and re-parents those
            // controls of those that have been moved.
            MoveControls();

            // DeleteControls - Delete those not in new schema - but in old.
            DeleteControls();

            // Names are reconciled after every structural change so that newly created controls
            // are included.
            UpdateControlNames();

        }

        private bool HasBeenAdded(ITableSchemaPart schemaPart)
        {
            // A part is new when its Id does not appear in the old schema.
            return mOldSchemaIdPartMap.ContainsKey(schemaPart.Id) == false;
        }

        private bool HasBeenDeleted(ITableSchemaPart schemaPart)
        {
            // A part is gone when its Id does not appear in the new schema.
            return mNewSchemaIdPartMap.ContainsKey(schemaPart.Id) == false;
        }

        private bool HasBeenMoved(ITableSchemaPart schemaPart)
        {
            // A part absent from the old schema counts as added, not moved, so it returns false
            // here.
            ITableSchemaPart oldSchemaPart;

            // if it was in the old schema, but with a different parent, it has been moved
            if (mOldSchemaIdPartMap.TryGetValue(schemaPart.Id, out oldSchemaPart) &&
                oldSchemaPart.ParentSchemaPartId != schemaPart.ParentSchemaPartId)
            {
                return true;
            }

            return false;
        }

        private void CreateControls(ITableSchemaContainer container, RaltaRix.Adapters.IControl parentControl)
        {

            // Walks the container's Layout depth first and skips parts that are neither sections
            // nor rows.
            foreach (ITableSchemaPart part in container.Layout)
            {
                // If the part is to be tableschemasection then a new tablesection control would be created.
                if (part is TableSchemaSection)
                {
                    // An existing section keeps its control, and a new section gets a freshly
                    // created one. Either control becomes the parent for the section's contents,
                    // so the cells of a new nested section land inside it.
                    RaltaRix.Adapters.IControl control = ((TableSchemaSection)part).Control;
                    if (HasBeenAdded(part))
                    {
                        control = CreateTableSectionControl((TableSchemaSection)part, parentControl);
                    }
                    CreateControls((TableSchemaSection)part, control);
                }
                else if (part is TableSchemaRow)
                {
                    // Rows have no control of their own, so their new cells are created directly
                    // under the enclosing section or table control.
                    foreach (TableSchemaCell cell in ((TableSchemaRow)part).Cells)
                    {
                        if (HasBeenAdded(cell))
                        {
                            CreateTableCellControl(cell, parentControl);
                        }
                    }
                }
            }
        }

        private RaltaRix.Adapters.IControl CreateTableSectionControl(TableSchemaSection section, RaltaRix.Adapters.IControl parentControl)
        {
            // The designer host creates the section, so it belongs to the design container.
            RaltaRix.Adapters.Web.Controls.TableSection tableSectionControl = (RaltaRix.Adapters.Web.Controls.TableSection)DesignerHost.CreateComponent(typeof(RaltaRix.Adapters.Web.Controls.TableSection));

            PropertyDescriptor controlCollectionProperty = TypeDescriptor.GetProperties(parentControl)["Controls"];

            // The Changing and Changed notifications on the parent's Controls property frame the
            // add so the change service records it.
            ComponentChangeService.OnComponentChanging(parentControl, controlCollectionProperty);
            parentControl.Controls.Add(tableSectionControl);
            ComponentChangeService.OnComponentChanged(parentControl, controlCollectionProperty, null, parentControl.Controls);

            // Schema and control are linked both ways. Later passes read the control back through
            // section.Control.
            tableSectionControl.Schema = section;
            section.Control = tableSectionControl;

            ((ITableSectionContainerControl)parentControl).RegisterChildTableSection(tableSectionControl);

            // The parent must implement ITableSectionContainerControl, otherwise the cast above
            // throws InvalidCastException.
            return tableSectionControl;
        }

        private void CreateTableSchemaCellMatchRule(RaltaRix.Adapters.IMatchControl control, TableSchemaCell cell)
        {
            // Cell rules refer to the schema cell by its Id.
            RaltaRix.Adapters.Web.MatchRules.TableSchemaCellMatchRule rule = (RaltaRix.Adapters.Web.MatchRules.TableSchemaCellMatchRule)CreateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.TableSchemaCellMatchRule), control);
            rule.SchemaCellId = cell.Id;
        }

        private void CreateTableSchemaRowMatchRule(RaltaRix.Adapters.IMatchControl control, TableSchemaCell cell)
        {
            RaltaRix.Adapters.Web.MatchRules.TableSchemaRowMatchRule rule = (RaltaRix.Adapters.Web.MatchRules.TableSchemaRowMatchRule)CreateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.TableSchemaRowMatchRule), control);
            // Row rules use the cell's parent id, so the rule refers to the row that holds the
            // cell.
            rule.SchemaRowId = cell.ParentSchemaPartId;
        }

        private void CreateTableSchemaHeadCellMatchRule(RaltaRix.Adapters.IMatchControl control, TableSchemaCell cell)
        {
            RaltaRix.Adapters.Web.MatchRules.TableSchemaHeadCellMatchRule rule = (RaltaRix.Adapters.Web.MatchRules.TableSchemaHeadCellMatchRule)CreateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.TableSchemaHeadCellMatchRule), control);
            // Head cell rules also refer to the schema cell by its Id.
            rule.SchemaCellId = cell.Id;
        }

        private RaltaRix.Adapters.IMatchRule CreateMatchRule(Type type, RaltaRix.Adapters.IMatchControl control)
        {
            // The type needs a parameterless constructor and must implement both IMatchRule and
            // IComponent for the casts to succeed.
            RaltaRix.Adapters.IMatchRule rule = (RaltaRix.Adapters.IMatchRule)Activator.CreateInstance(type);
            // The rule joins the same container as the control's adapter site.
            control.Adapter.Site.Container.Add((IComponent)rule);
            // The rule list is changed only while holding its SyncRoot lock.
            lock (control.MatchRules.SyncRoot)
            {
                control.MatchRules.Add(rule);
            }

            return rule;
        }

        private void MoveControls()
        {
            // Only parts that appear in both schemas under different parents are moved. The new
            // parent comes from the new schema.
            foreach (KeyValuePair<Guid, ITableSchemaPart> pair in mNewSchemaIdPartMap)
            {
                ITableSchemaPart schemaPart = pair.Value;
                if (HasBeenMoved(schemaPart))
                {
                    RaltaRix.Adapters.IControl parentControl = GetNewParentControl(schemaPart);
                    RaltaRix.Adapters.IControl control = null;
                    if (schemaPart is TableSchemaSection)
                    {
                        control = (schemaPart as TableSchemaSection).Control;
                    }
                    else if (schemaPart is TableSchemaCell)
                    {
                        control = (schemaPart as TableSchemaCell).Control;
                    }
                    else if (schemaPart is TableSchemaRow)
                    {
                        TableSchemaRow row = schemaPart as TableSchemaRow;
                        // A moved row is handled cell by cell because rows have no control. The
                        // control stays null, so the ReparentControl call after the branches does
                        // nothing for rows.
                        foreach (TableSchemaCell cell in row.Cells)
                        {
                            ReparentControl(cell.Control, parentControl);
                        }
                    }

                    ReparentControl(control, parentControl);
                }
            }
        }

        private void ReparentControl(RaltaRix.Adapters.IControl control, RaltaRix.Adapters.IControl newParent)
        {
            // A null control is ignored.
            if (control != null)
            {
                // The control must already have a parent. It is removed from that parent before
                // being added to the new one, and each step is framed by change notifications.
                var oldParent = control.Parent;
                PropertyDescriptor controlCollectionProperty = TypeDescriptor.GetProperties(oldParent)["Controls"];

                ComponentChangeService.OnComponentChanging(oldParent, controlCollectionProperty);
                oldParent.Controls.Remove(control);
                ComponentChangeService.OnComponentChanged(oldParent, controlCollectionProperty, null, oldParent.Controls);

                controlCollectionProperty = TypeDescriptor.GetProperties(newParent)["Controls"];

                ComponentChangeService.OnComponentChanging(newParent, controlCollectionProperty);
                newParent.Controls.Add(control);
                ComponentChangeService.OnComponentChanged(newParent, controlCollectionProperty, null, control.Controls);
            }
        }

        private RaltaRix.Adapters.IControl GetNewParentControl(ITableSchemaPart schemaPart)
        {
            ITableSchemaPart parent;
            // A missing parent Id leaves parent null, which falls through to the table control.
            mNewSchemaIdPartMap.TryGetValue(schemaPart.ParentSchemaPartId, out parent);

            if (parent is TableSchemaSection)
            {
                return (parent as TableSchemaSection).Control;
            }
            else if (parent is TableSchemaRow)
            {
                // Rows have no control, so the search continues at the row's own parent. A cell in
                // row R of section S resolves to S.Control, and a cell in a top-level row resolves
                // to the table.
                return GetNewParentControl(parent);
            }

            return mTable;
        }

        private void DeleteControls()
        {
            // Old parts that are missing from the new schema are destroyed. Rows yield a null
            // control, which DestroyControl skips.
            foreach (KeyValuePair<Guid, ITableSchemaPart> pair in mOldSchemaIdPartMap)
            {
                ITableSchemaPart schemaPart = pair.Value;
                if (HasBeenDeleted(schemaPart))
                {
                    RaltaRix.Adapters.IControl control = null;
                    if (schemaPart is TableSchemaSection)
                    {
                        control = (schemaPart as TableSchemaSection).Control;
                    }
                    else if (schemaPart is TableSchemaCell)
                    {
                        control = (schemaPart as TableSchemaCell).Control;
                    }

                    DestroyControl(control);
                }
            }
        }

        private void UpdateControlNames()
        {
            // The table itself is named first, then every section and cell of the new schema.
            UpdateControlName(mTable.Schema, mTable);

            foreach (ITableSchemaPart schemaPart in mNewSchemaIdPartMap.Values)
            {
                if (schemaPart is TableSchemaSection)
                {
                    TableSchemaSection section = schemaPart as TableSchemaSection;
                    UpdateControlName(section, section.Control);
                }
                else if (schemaPart is TableSchemaCell)
                {
                    TableSchemaCell cell = schemaPart as TableSchemaCell;
                    UpdateControlName(cell, cell.Control);
                }
            }
        }

        /// <summary>
        /// The control must be non-null, so a section or cell without a Control throws here.
        /// </summary>
        private void UpdateControlName(INameableTableSchemaPart schemaPart, RaltaRix.Adapters.IControl control)
        {
            // Only controls whose name differs from the schema name are renamed.
            if (control.Name != schemaPart.Name)
            {
                // The naming service builds a name in the designer container from the schema name
                // and the control type. The result is copied back, so the schema part and the
                // control hold the same name afterwards.
                control.Name = NamingService.CreateName(DesignerHost.Container, schemaPart.Name, control.GetType());
                schemaPart.Name = control.Name;
            }
        }

        private static void DestroyControl(RaltaRix.Adapters.IControl control)
        {
            // Controls that are null or no longer sited are left alone.
            if (control != null && control.Site != null)
            {
				RaltaRix.Adapters.ControlDesignerHelper.DestroyControl(control);
            }
        }

        private IComponentChangeService ComponentChangeService
        {
            [DebuggerStepThrough]
            get 
            {
                // Resolved on first use and cached. A missing service throws
                // ServiceNotAvailableException.
                if (mComponentChangeService == null)
                {
                    mComponentChangeService = mServiceProvider.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                    if (mComponentChangeService == null)
                    {
                        throw new ServiceNotAvailableException(typeof(IComponentChangeService));
                    }
                }
                return mComponentChangeService;
            }
        }

        private RaltaRix.Adapters.Design.ITargetDesignerContainer TargetDesignerContainer
        {
            [DebuggerStepThrough]
            get
            {
                // Uses the same lazy pattern and throws BaseApplicationException when the
                // container is not provided.
                if (mTargetDesignerContainer == null)
                {
                    mTargetDesignerContainer = mServiceProvider.GetService(typeof(RaltaRix.Adapters.Design.ITargetDesignerContainer)) as RaltaRix.Adapters.Design.ITargetDesignerContainer;
                    if (mTargetDesignerContainer == null)
                    {
                        throw new BaseApplicationException("Could not retrieve ITargetDesignerContainer.");
                    }
                }
                return mTargetDesignerContainer;
            }
        }

        private INamingService NamingService
        {
            [DebuggerStepThrough]
            get 
            {
                // Resolved once and cached. Throws BaseApplicationException when the service is
                // missing.
                if (mNamingService == null)
                {
                    mNamingService = mServiceProvider.GetService(typeof(INamingService)) as INamingService;
                    if (mNamingService == null)
                    {
                        throw new BaseApplicationException("Could not retrieve IComponentChangeService.");
                    }
                }
                return mNamingService;  
            }
        }

        private IDesignerHost DesignerHost
        {
            [DebuggerStepThrough]
            get
            {
                if (mHost == null)
                {
                    // Resolved once and cached. CreateTableSectionControl and UpdateControlName
                    // both depend on it.
                    mHost = mServiceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (mHost == null)
                    {
                        throw new BaseApplicationException("Could not retrieve IDesignerHost.");
                    }
                }
                return mHost;
            }
        }        
    }
}
