using RaltaRix.TypeManagement;
using RaltaRix.Design;
using RaltaRix.DynamicMembers;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Web;
using Torrovio.RaltaRix;
using mshtml;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web.Controls
{
	/// <summary>
	/// Wraps an 'HtmlTableElement' Element. 
	/// </summary>
	/// <remarks>For use with 'WrapHtmlDocumentElement'.</remarks>
	[ObjectExplorerContainer(true, false)]
	[ToolboxBitmap(typeof(Table), "Table.bmp")]
	[ToolboxItem(false)]
	public class Table : WebControl, ITableSectionContainerControl
	{
		private DataSet mDataSet;
		private TableSchema mSchema;
		private TableSectionDynamicPropertyHelper mTableSectionDynamicPropertyHelper;

		public override bool StaticChildren
		{
			get { return true; }
		}

		public Table(bool isTemporary)
			: base(isTemporary)
		{
		}

		public Table()
			: base()
		{
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeLastKnownVersion)]
		protected HtmlTableElement TableElement
		{
			get { return Element as HtmlTableElement; }
		}

		/// <summary>
		/// Enumerates all the TableRows of the table, including additional rows that are 
		/// represented by TableSections.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public TableRowCollection Rows
		{
			get
			{
				VerifyElement();
				return new TableRowCollection(TableElement.Rows, Adapter);
			}
		}

		/// <summary>
		/// Enumerates all the TableCells of the table.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeAllMembers)]
		public TableCellCollection Cells
		{
			get
			{
				VerifyElement();
				return new TableCellCollection(TableElement.Cells, Adapter);
			}
		}

		/// <summary>
		/// Gets the HorizontalAlignment of the table.
		/// </summary>
		/// <includevar name="@html_tableelement_horizontalalignment" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public HorizontalAlignment HorizontalAlignment
		{
			get
			{
				VerifyElement();
				return TableElement.HorizontalAlignment;
			}
			set
			{
				VerifyElement();
				TableElement.HorizontalAlignment = value;
			}
		}

		/// <summary>
		/// Gets the URL for the table's background image. 
		/// </summary>
		/// <includevar name="@html_tableelement_background" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeAllMembers)]
		public string BackgroundImage
		{
			get
			{
				VerifyElement();
				return TableElement.Document.StringFromUri(TableElement.BackgroundImage);
			}
			set
			{
				VerifyElement();
				TableElement.BackgroundImage = TableElement.Document.UriFromString(value);
			}
		}

		/// <summary>
		/// Gets the background color of the table.
		/// </summary>
		/// <includevar name="@html_tableelement_bgcolor" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public Color BackgroundColor
		{
			get
			{
				VerifyElement();
				return TableElement.BackgroundColor;
			}
			set
			{
				VerifyElement();
				TableElement.BackgroundColor = value;
			}
		}

		/// <summary>
		/// Gets the width, in pixels, of the table border. 
		/// </summary>
		/// <includevar name="@html_tableelement_border" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public int Border
		{
			get
			{
				VerifyElement();
				return TableElement.Border;
			}
			set
			{
				VerifyElement();
				TableElement.Border = value;
			}
		}

		/// <summary>
		/// Gets the color of the table border.
		/// </summary>
		/// <includevar name="@html_tableelement_bordercolor" />
		/// <remarks>
		/// The hex value int higher and lower order bytes may be reversed for this valueId compared to the colors
		/// displayed in Style. This is normal.
		/// </remarks>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public Color BorderColor
		{
			get
			{
				VerifyElement();
				return TableElement.BorderColor;
			}
			set
			{
				VerifyElement();
				TableElement.BorderColor = value;
			}
		}

		/// <summary>
		/// Gets the distance between table cell walls and the content within.
		/// </summary>
		/// <includevar name="@html_tableelement_cellpadding" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public int CellPadding
		{
			get
			{
				VerifyElement();
				return TableElement.CellPadding;
			}
		}

		/// <summary>
		/// Gets the distance unit for the table cell padding.
		/// </summary>
		/// <includevar name="@html_tableelement_cellpadding" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public SizeUnit CellPaddingUnit
		{
			get
			{
				VerifyElement();
				return TableElement.CellPaddingUnit;
			}
		}

		/// <summary>
		/// Gets the distance between adjacent table cells, in pixels. 
		/// </summary>
		/// <includevar name="@html_tableelement_cellspacing" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public int CellSpacing
		{
			get
			{
				VerifyElement();
				return TableElement.CellSpacing;
			}
		}

		/// <summary>
		/// Gets the distance unit for the spacing between adjacent table cells.
		/// </summary>
		/// <includevar name="@html_tableelement_cellspacing" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public SizeUnit CellSpacingUnit
		{
			get
			{
				VerifyElement();
				return TableElement.CellSpacingUnit;
			}
		}

		/// <summary>
		/// Gets the number of columns in the table.
		/// </summary>
		/// <includevar name="@html_tableelement_cols" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeAllMembers)]
		public int ColumnCount
		{
			get
			{
				VerifyElement();
				return TableElement.ColumnCount;
			}
		}

		/// <summary>
		/// Gets the width of the table.
		/// </summary>
		/// <includevar name="@html_tableelement_width" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public int Width
		{
			get
			{
				VerifyElement();
				return TableElement.Width;
			}
		}

		/// <summary>
		/// Gets the width unit for the table.
		/// </summary>
		/// <includevar name="@html_tableelement_width" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public SizeUnit WidthUnit
		{
			get
			{
				VerifyElement();
				return TableElement.WidthUnit;
			}
		}

		/// <summary>
		/// Gets the height of the table.
		/// </summary>
		/// <includevar name="@html_tableelement_height" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public int Height
		{
			get
			{
				VerifyElement();
				return TableElement.Height;
			}
		}

		/// <summary>
		/// Gets the height unit for the table.
		/// </summary>
		/// <includevar name="@html_tableelement_height" />
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public SizeUnit HeightUnit
		{
			get
			{
				VerifyElement();
				return TableElement.HeightUnit;
			}
		}

		[Browsable(false)]
		public override string Name
		{
			[DebuggerStepThrough]
			get
			{
				return base.Name;
			}
			set
			{
				base.Name = value;
				if (Schema != null && Schema.Name != base.Name)
				{
					// Keep the schema name in synch
					Schema.Name = base.Name;
				}
			}
		}

		protected override Type GetAllowedTargetType()
		{
			return typeof(HtmlTableElement);
		}

		/// <summary>
		/// Sets the width of the table.
		/// </summary>
		/// <includevar name="@html_tableelement_width" />
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public void SetWidth(int width, SizeUnit unit)
		{
			VerifyElement();
			TableElement.SetWidth(width, unit);
		}

		/// <summary>
		/// Sets the height of the table.
		/// </summary>
		/// <includevar name="@html_tableelement_height" />
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public void SetHeight(int height, SizeUnit unit)
		{
			VerifyElement();
			TableElement.SetHeight(height, unit);
		}

		/// <summary>
		/// Sets the distance between table cell walls and the content within. 
		/// </summary>
		/// <includevar name="@html_tableelement_cellpadding" />
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public void SetCellPadding(int padding, SizeUnit unit)
		{
			VerifyElement();
			TableElement.SetCellPadding(padding, unit);
		}

		/// <summary>
		/// Sets the distance between adjacent table cells.
		/// </summary>
		/// <includevar name="@html_tableelement_cellspacing" />
		[MemberVisibility(MemberVisibilityLevel.IncludeMatchedMembers)]
		public void SetCellSpacing(int spacing, SizeUnit unit)
		{
			VerifyElement();
			TableElement.SetCellSpacing(spacing, unit);
		}

		/// <summary>
		/// Returns whether a row exists at the given index.
		/// </summary>
		[Description("Returns whether a row exists at the given index.")]
		[MemberVisibility(MemberVisibilityLevel.IncludeAllMembers)]
		public bool RowExists(int row)
		{
			bool exists = false;

			VerifyElement();

			if (row >= 0)
			{
				var rows = TableElement.Rows;
				exists = (rows != null) && (row < rows.Count);
			}

			return exists;
		}

		/// <summary>
		/// Returns whether a cell exists at the given indexes.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.IncludeAllMembers)]
		public bool CellExists(int row, int col)
		{
			bool exists = false;

			VerifyElement();

			if (row >= 0 && col >= 0)
			{
				var rows = TableElement.Rows;
				if (rows != null && row < rows.Count)
				{
					HtmlTableRowElement tr = rows[row] as HtmlTableRowElement;
					if (tr != null)
					{
						HtmlElementCollection cells = tr.Cells;
						exists = (cells != null) && (col < cells.Count);
					}
				}
			}

			return exists;
		}

		/// <summary>
		/// Gets a TableRow at the given index.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.IncludeAllMembers)]
		public TableRow GetRow(int row)
		{
			TableRow tableRow = null;

			VerifyElement();

			if (row >= 0)
			{
				var rows = TableElement.Rows;
				if (rows != null && row < rows.Count)
				{
					HtmlTableRowElement tr = rows[row] as HtmlTableRowElement;
					if (tr != null)
					{
						tableRow = tr.Control as TableRow;

						// If no control already mapped to the element then create a new one
						tableRow = (tableRow == null ? CreateControl(tr, Adapter) as TableRow : tableRow);
					}
				}
			}
			
			return tableRow;
		}

		/// <summary>
		/// Gets a TableCell at the given indexes.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.IncludeAllMembers)]
		public TableCell GetCell(int row, int col)
		{
			TableCell tableCell = null;

			VerifyElement();

			if (row >= 0 && col >= 0)
			{
				var rows = TableElement.Rows;
				if (rows != null && row < rows.Count)
				{
					HtmlTableRowElement tr = rows[row] as HtmlTableRowElement;
					if (tr != null)
					{
						HtmlElementCollection cells = tr.Cells;
						if (cells != null && col < cells.Count)
						{
							HtmlTableCellElement td = cells[col] as HtmlTableCellElement;
							if (td != null)
							{
								tableCell = td.Control as TableCell;

								// If no control already mapped to the element then create a new one
								tableCell = (tableCell == null ? CreateControl(td, Adapter) as TableCell : tableCell);
							}
						}
					}
				}
			}

			return tableCell;
		}

		/// <summary>
		/// Gets the string value of a TableCell at the given indexes.
		/// </summary>
		[MemberVisibility(MemberVisibilityLevel.IncludeAllMembers)]
		public string GetCellValue(int row, int col)
		{
			string cellValue = null;

			VerifyElement();

			if (row >= 0 && col >= 0)
			{
				var rows = TableElement.Rows;
				if (rows != null && row < rows.Count)
				{
					HtmlTableRowElement tr = rows[row] as HtmlTableRowElement;
					if (tr != null)
					{
						HtmlElementCollection cells = tr.Cells;
						if (cells != null && col < cells.Count)
						{
							HtmlTableCellElement td = cells[col] as HtmlTableCellElement;
							if (td != null)
							{
								cellValue = td.InnerText;
							}
						}
					}
				}
			}
			
			return cellValue;
		}

		/// <summary>
		/// Specifies the schema of this table based on the identification of the TableSectionServices.
		/// The schema determines the mapping between Tables and Tablesections and thier associated columns
		/// and document elements.
		/// </summary>
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[MemberVisibility(MemberVisibilityLevel.IncludeLastKnownVersion)]
		public TableSchema Schema
		{
			[DebuggerStepThrough]
			get
			{
				if (mSchema == null)
				{
					mSchema = new TableSchema(Name);
				}
				
				return mSchema;
			}
			set
			{
				mSchema = value;
			}
		}

		/// <summary>
		/// Registers a child table section control with its table section control parent
		/// to enable dynamic properties and methods of the control.  This method is called
		/// internally by table section controls when the table is added to the control collection
		/// of the parent control.  This method may also be called directly to register a 
		/// child table section control as a child of a parent table section control.
		/// </summary>
		/// <param name="childTableSection">
		/// The child table section control to register.
		/// </param>
		[MemberVisibility(MemberVisibilityLevel.IncludeLastKnownVersion)]
		public void RegisterChildTableSection(TableSection childTableSection)
		{
			TableSectionDynamicPropertyHelper.RegisterChildTableSection(childTableSection);
		}

		/// <summary>
		/// Unregisters a table section control from its table section parent so the dynamic
		/// members are no longer available via the parent control.  This method is called
		/// internally by table section controls when the table is removed from the control
		/// collection of the parent control.  
		/// </summary>
		/// <param name="childTableSection">
		/// The child table section control to unregister.
		/// </param>
		[MemberVisibility(MemberVisibilityLevel.IncludeLastKnownVersion)]
		public void UnregisterChildTableSection(TableSection childTableSection)
		{
			TableSectionDynamicPropertyHelper.UnregisterChildTableSection(childTableSection);
		}

		/// <summary>
		/// This method should be called when a table section control's name changes.
		/// </summary>
		/// <param name="childTableSection"></param>
		[MemberVisibility(MemberVisibilityLevel.IncludeLastKnownVersion)]
		public void ChildTableSectionNameChanged(TableSection childTableSection)
		{
			TableSectionDynamicPropertyHelper.UpdateChildTableSectionName(childTableSection);
		}

		[MemberVisibility(MemberVisibilityLevel.IncludeLastKnownVersion)]
		public override object GetPropertyValue(string propertyName, string sourceString)
		{
			object propertyValue;
			if (TableElement != null && 
				TableSectionDynamicPropertyHelper.GetPropertyValue(propertyName, sourceString,
					TableElement.TableSectionTargets, out propertyValue))
			{
				return propertyValue;				
			}

			return base.GetPropertyValue(propertyName, sourceString);
		}

		protected override void AttachControls(ITarget target)
		{
			// Associate any Tablesections with the match results
			//	before we match the columns in the tablesection 
			AttachTableSections(target as HtmlTableElement);
			// Now we can attach the columns and or child tablesections
			base.AttachControls(target);
		}

		/// <summary>
		/// Populates the target table with the appropriate tablesection targets based on rows,columns,document structure
		/// in teh target table that map to tablesections within this control.
		/// </summary>
		protected void AttachTableSections(HtmlTableElement tableElement)
		{
			// Need to clear out the table section target collection of the targets
			// so we don't end up with fusued tablesections
			tableElement.TableSectionTargets.Clear();

			AttachTableSectionControls(tableElement);
		}

		private void AttachTableSectionControls(HtmlTableElement tableElement)
		{
			if (tableElement.TableSchemaMatchingCache == null)
			{
				return;
			}

			// Ensure if any pending postmatches for column exist that they are applied 
			// and cached so attaching the table section finds them
			tableElement.TableSchemaMatchingCache.ApplyPendingMatches();

			// Ensure that cached matches are appled to the target(s) 
			// to ensure order for multiple column matches is maintained
			tableElement.TableSchemaMatchingCache.ApplyMatchCacheToTable();

			// Attach the DOM Tabe to each unique tablesectiontarget
			foreach (TableSectionTarget tabletarget in tableElement.TableSectionTargets)
			{
				foreach (IControl control in Controls)
				{
					TableSection tablesection = control as TableSection;
					
					// If schema ids maatch then ready to then perform tablesection wise attach
					// This then attaches all the children recursively for the Tabletarget and its 
					// schema predefined structure
					if (tablesection != null && tablesection.SchemaId == tabletarget.Schema.Id)
					{
						tablesection.Attach(tabletarget);
						break;
					}
				}
			}
		}

		/// <summary>
		/// Returns a DataSet containing data tables for each TableSection defined in the table.
		/// </summary>
		[Description("Returns a DataSet containing data tables for each TableSection defined in the table.")]
		public DataSet GetDataSet()
		{
			mDataSet = null;
			return InternalGetDataSet();
		}

		private DataSet InternalGetDataSet()
		{
			if (mDataSet == null)
			{
				DataSet dataSet = new DataSet(Name);
				
				// Only need to populate data tables if the table schema is defined
				if (Schema.IsDefined)
				{
					// Only interested in TableSection child controls
					foreach (IControl control in Controls)
					{
						if (control is TableSection)
						{
							TableSection tableSection = control as TableSection;
							
							// Gets a new DataTable for the table section
							DataTable dataTable = tableSection.GetTable();
							
							// Add the top level table sections to the dataset
							dataSet.Tables.Add(dataTable);

							// Recursively get child tables examining each child control
							AddChildDataTablesToDataSet(tableSection, dataTable, ref dataSet);
						}
					}
				}
				
				mDataSet = dataSet;
			}
			
			return mDataSet;
		}

		private static void AddChildDataTablesToDataSet(TableSection tableSection, DataTable parentDataTable, ref DataSet dataSet)
		{
			foreach (IControl control in tableSection.Controls)
			{
				if (control is TableSection)
				{
					TableSection childTableSection = control as TableSection;

					// Gets a new DataTable for the table section
					DataTable dataTable = childTableSection.GetTable();

					// Add to the dataset of tables
					dataSet.Tables.Add(dataTable);

					// Recursively walk down to the child tables (esp SUB level child tables)
					AddChildDataTablesToDataSet(childTableSection, dataTable, ref dataSet);

					// As this is a child table we need to decorate the parent with a relationship
					// using the last column of the table and the first columns of the parent table

					// Parent Table - first column
					DataColumn parentColumn = parentDataTable.Columns[0];

					// Child Table - last column
					DataColumn childColumn = dataTable.Columns[dataTable.Columns.Count - 1];

					// Create a relation called <parent table name>_<child table name>
					DataRelation relation = new DataRelation(parentDataTable.TableName + "_" +
						dataTable.TableName, parentColumn, childColumn);

					// Now add this relation to the dataset for the top level table.
					dataSet.Relations.Add(relation);
				}
			}
		}
		
		private TableSectionDynamicPropertyHelper TableSectionDynamicPropertyHelper
		{
			[DebuggerStepThrough]
			get
			{
				if (mTableSectionDynamicPropertyHelper == null)
				{
					mTableSectionDynamicPropertyHelper = new TableSectionDynamicPropertyHelper(DynamicMembers);
				}
				
				return mTableSectionDynamicPropertyHelper;
			}
		}

		/// <see cref="WebControl.MatchInProcess(ITargetProvider)"/>
		[MemberVisibility(MemberVisibilityLevel.IncludeLastKnownVersion)]
		public override bool MatchInProcess(ITargetProvider provider)
		{
			bool shouldMatchOutOfProcess = false;

			try
			{
				if (!CanMatch)
				{
					Diagnostic.TraceVerbose(TraceCategory.MANIFEST, Adapter, this, "MatchInProcess: CanMatch=false");
					return shouldMatchOutOfProcess;
				}
					
				List<MatchElementResult> matchElementResults = new List<MatchElementResult>();

				if (MatchInProcess(provider, matchElementResults, UseKeys, false))
				{
					foreach (MatchElementResult matchElementResult in matchElementResults)
					{
						if (matchElementResult.AdditionalResults.Count > 0)
						{
							Table cloned = null;

							HtmlTableElement tableElement = (HtmlTableElement)matchElementResult.HtmlElement;

							cloned = (Table)SetupCloning(tableElement); // no container

							cloned.AttachTarget(tableElement);
							int index = 0;
							cloned.AttachResults(tableElement, matchElementResult.AdditionalResults, ref index);
							cloned.OnCreated(EventArgs.Empty);
						}
						else
						{
							AttachInternal(matchElementResult.HtmlElement);
						}
					}

					MatchingStatusService?.Matched(this, 1);
				}
				else
				{
					Diagnostic.TraceVerbose(TraceCategory.MANIFEST, Adapter, this, "MatchInProcess: Javascript failed. Matching out of process.");
					shouldMatchOutOfProcess = true;
				}
			}
			catch (Torrovio.Exceptions.BaseApplicationException baex)
			{
				Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null,
					string.Format("WebControl.MatchInProcess : {0} occurred for control '{1}'; skipping control", baex.GetType().Name, Name));

				Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, baex.ToString());
				Diagnostic.PublishException(baex);

			}
			catch (Exception ex)
			{
				if (WebAdapter.IsIgnorableWebException(ex))
				{
					Diagnostic.TraceWarning(TraceCategory.WEB, Adapter, null,
						string.Format("WebControl.MatchInProcess : {0} occurred for control '{1}'; skipping control", ex.GetType().Name, Name));

					Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, null, ex.ToString());
					Diagnostic.PublishException(ex);

					if (IsCreated || Target != null)
					{
						try
						{
							Detach();
						}
						catch (Exception eDetachedControl)
						{
							NameValueCollection namedValueCollection = new NameValueCollection();
							namedValueCollection.Add("Additional Information:",
								string.Format("An exception occurred while detaching the table {0}", this));
							Diagnostic.PublishException(eDetachedControl, namedValueCollection);
						}
					}

					if (Target != null)
					{
						try
						{
							DetachTarget();
						}
						catch (Exception eDetachedTarget)
						{
							NameValueCollection namedValueCollection = new NameValueCollection();
							namedValueCollection.Add("Additional Information:",
								string.Format("An exception occurred while detaching target for table {0}", this));
							Diagnostic.PublishException(eDetachedTarget, namedValueCollection);
						}
					}
				}
				else
				{
					throw;
				}
			}

			return shouldMatchOutOfProcess;
		}

		/// <summary>
		/// Indicates whether this 'Table' is a container control.
		/// </summary>
		/// <remarks>
		/// A 'Table' is never a container, therefore its prevailing <see cref="IsContainer"/> value is ignored.
		/// </remarks>
		[Browsable(false)]
		[DefaultValue(false)]
		public override bool IsContainer
		{
			get
			{
				return false;
			}

			set
			{
				// ignore
			}
		}

		/// <inheritdoc />
		[Browsable(false)]
		public override bool CanModifyIsContainer
		{
			get { return false; }
		}

		private void AttachResults(HtmlTableElement table, List<object> results, ref int index)
		{
			//   Need to clear out the table section target collection of the targets
			//   so we don't end up with fused table sections
			table.TableSectionTargets.Clear();

			HtmlTableRowElement tableRowElement = null;
			HtmlElementCollection tableRows = table.Rows;

			// The results list is a flat list of alternating matched guid values and IHTMLElements.
			while (index < results.Count)
			{
				Guid matchedSchemaId = new Guid((string)results[index++]);

				ITableSchemaPart matchedTableSchemaPart = Schema.GetPartById(matchedSchemaId);

				if (matchedTableSchemaPart is TableSchemaRow)
				{
					IHTMLElement element = (IHTMLElement)results[index++];
					tableRowElement = (HtmlTableRowElement)table.Document.CreateElement(element);
					tableRowElement.RowSchema = (TableSchemaRow)matchedTableSchemaPart;
				}
				else if (matchedTableSchemaPart is TableSchemaCell)
				{
					TableSchemaCell tableSchemaCell = ((TableSchemaCell)matchedTableSchemaPart);
					IHTMLElement element = (IHTMLElement)results[index++];

					foreach (IControl control in Controls)
					{
						TableCell tableCell = control as TableCell;
	
						if (tableCell != null && tableCell.CanMatch && tableCell.CellSchemaId == matchedSchemaId)
						{
							
							HtmlTableCellElement cellElement 
								= (HtmlTableCellElement) table.Document.CreateElement(element);
							
							cellElement.CellSchema = (TableSchemaCell)matchedTableSchemaPart;

							tableCell.AttachInternal(cellElement);

							break;
						}
					}
				}
				else
				{
					TableSchemaSection tableSchemaSection = (TableSchemaSection)matchedTableSchemaPart;
					int sectionIndex = index;

					foreach (IControl control in Controls)
					{
						TableSection tableSection = control as TableSection;

						if (tableSection != null && tableSection.CanMatch && tableSection.SchemaId == matchedSchemaId)
						{
							// attach the results to the tableSection
							tableSection.AttachResults(table, tableRows, null, Schema, tableSchemaSection, results, ref index);
							break;
						}
					}

					// no section took the results: step over the section's first and last row index
					if (index == sectionIndex)
						index += 2;
				}
			}
		}
	}
}
