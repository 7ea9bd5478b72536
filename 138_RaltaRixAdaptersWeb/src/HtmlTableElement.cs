/*
 * Wraps a native MSHTML table so the adapter can read and change its layout attributes, list its
 * rows and cells, and keep the table-section targets and schema-matching cache built on top of it.
 * Initialize casts the native object to the three table interfaces before base initialization
 * runs. Dispose clears them under SyncRoot, after which the NativeTable and NativeTable2 accessors
 * throw ObjectDisposedException. Row and cell listing move onto the process's thread when needed
 * by calling themselves again through a cached delegate. ClearTableSchema tears down both the
 * cache and every section target, recursing through nested sections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web
{
	[Designer("RaltaRix.Adapters.Web.Design.HtmlTableElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxItem(false), ToolboxBitmap(typeof(Table))]
	public class HtmlTableElement : HtmlElement, IHtmlTable
	{		
		#region Properties		
		/// <summary>
		/// Set only in Initialize and nulled in Dispose. Every attribute property below goes
		/// through NativeTable, so all of them throw ObjectDisposedException once the element is
		/// disposed.
		/// </summary>
		private mshtml.IHTMLTable mIHTMLTable;
		[Browsable(false)]
		public mshtml.IHTMLTable NativeTable
		{get {if(IsDisposed){throw new ObjectDisposedException(this.GetType().Name);} return mIHTMLTable;}}		
		private mshtml.IHTMLTable2 mIHTMLTable2;
		[Browsable(false)]
		public mshtml.IHTMLTable2 NativeTable2
		{get {if(IsDisposed){throw new ObjectDisposedException(this.GetType().Name);} return mIHTMLTable2;}}
		private mshtml.IHTMLTable3 mIHTMLTable3;
		[Browsable(false)]
		public mshtml.IHTMLTable3 NativeTable3
		{get {return mIHTMLTable3;}}
		
		[Browsable(false)]
		public HtmlElementCollection Cells
		{get {return this.GetCells();}}
		
		/// <summary>
		/// When InvokeRequired is true, the method calls itself again through Process.Invoke, so
		/// the native cells collection is read only on the call that passes that check. A null
		/// native collection gives an empty HtmlElementCollection rather than null, and exceptions
		/// are published to diagnostics and rethrown unchanged.
		/// </summary>
		protected virtual HtmlElementCollection GetCells()
		{
			if(this.Process.InvokeRequired)
			{
				// The delegate is created on the first cross-thread call and reused after that.
				if(this.mGetCellsDelegate == null){this.mGetCellsDelegate = new HtmlObject.GetElementCollectionDelegate(this.GetCells);}
				return this.Process.Invoke(this.mGetCellsDelegate, null) as HtmlElementCollection;
			}
			try
			{
				HtmlElementCollection result;
				mshtml.IHTMLElementCollection nativeCells = this.NativeTable2.cells;
				if(nativeCells != null)
				{result = new HtmlElementCollection(this.Document, nativeCells);}
				else
				{result = new HtmlElementCollection();}
				return result;
			}
			catch(Exception e)
			{
				RaltaRix.Diagnostics.Diagnostic.PublishException(e);
				throw;
			}
		}
		private HtmlObject.GetElementCollectionDelegate mGetCellsDelegate;
		
		/// <summary>
		/// Created lazily by the TableSectionTargets getter, so callers never see null;
		/// ClearTableSchema disposes its entries and empties it.
		/// </summary>
		private List<TableSectionTarget> mTableSectionTargets;
		[Browsable(false)]
		public List<TableSectionTarget> TableSectionTargets
		{get{if(this.mTableSectionTargets == null){this.mTableSectionTargets = new List<TableSectionTarget>();}return this.mTableSectionTargets;}}
		
		/// <summary>
		/// Holds the row and cell matches whose RowSchema and CellSchema ClearTableSchema resets;
		/// null means no matching is cached.
		/// </summary>
		private TableMatchCache mTableSchemaMatchingCache;
		[Browsable(false)]
		public TableMatchCache TableSchemaMatchingCache
		{
			[DebuggerStepThrough]get{return this.mTableSchemaMatchingCache;}
			[DebuggerStepThrough]set{this.mTableSchemaMatchingCache = value;}
		}
		#endregion
				
		#region Methods
		/// <summary>
		/// Reset the attachment variables that stop the stack overflow created by having the control monitor BindComplete event which iterates
		/// through this element's parent which is this element
		/// </summary>
		public override void Detach()
		{
			if(this.Control != null){this.Control.ForwardObjectExplorerEvent = false;}
			if(this.Control != null){this.Control.ForwardObjectExplorerEvent = true;}
			base.Detach();
		}
		/// <summary>
		/// Asks each section target, in list order, for the section that owns the row index and
		/// returns the first non-null answer, so the earlier section wins when two claim the same
		/// row. Returns null when the list is empty or no section claims the row.
		/// </summary>
		public TableSectionTarget GetParentForRow(int row)
		{
			foreach(TableSectionTarget t in this.TableSectionTargets)
			{
				TableSectionTarget rteturn = t.GetTableSectionForRow(row);
				if(rteturn != null){return rteturn;}
			}
			return null;
		}
		
		[Browsable(false)]
		public HtmlElementCollection Rows
		{get {return this.GetRows();}}
		/// <summary>
		/// Explicit interface member that returns the same collection as the public Rows property,
		/// typed as IIndexedCollection.
		/// </summary>
		[Browsable(false)]
		IIndexedCollection IHtmlTable.Rows
		{get {return this.GetRows();}}
		
		/// <summary>
		/// Follows the same pattern as GetCells but reads the rows collection through NativeTable
		/// instead of the cells collection through NativeTable2.
		/// </summary>
		protected virtual HtmlElementCollection GetRows()
		{
			if(this.Process.InvokeRequired)
			{
				if(this.mGetRowsDelegate == null){this.mGetRowsDelegate = new HtmlObject.GetElementCollectionDelegate(this.GetRows);}
				return this.Process.Invoke(this.mGetRowsDelegate, null) as HtmlElementCollection;
			}
			try
			{
				HtmlElementCollection result;
				mshtml.IHTMLElementCollection nativeRows = this.NativeTable.rows;
				if(nativeRows != null)
				{result = new HtmlElementCollection(this.Document, nativeRows);}
				else
				{result = new HtmlElementCollection();}
				return result;
			}
			catch(Exception e)
			{
				RaltaRix.Diagnostics.Diagnostic.PublishException(e);
				throw;
			}
		}
		private HtmlObject.GetElementCollectionDelegate mGetRowsDelegate;
		
		public HorizontalAlignment HorizontalAlignment
		{
			// A null align attribute, or a value that is not a HorizontalAlignment name, reads as
			// Left.
			get{return HtmlUtilities.StringToHorizontalAlignment(this.NativeTable.align);}
			set{this.NativeTable.align = HtmlUtilities.HorizontalAlignmentToString(value);}
		}
		
		public Uri BackgroundImage
		{
			// Resolves the background attribute against the document URL, so a relative value such
			// as "img/bg.png" becomes an absolute Uri; an unset attribute gives null.
			get{Uri result = null; if(this.NativeTable.background != null){result = new Uri(this.Document.Url, this.NativeTable.background);} return result;}
			// Assigning null clears the attribute.
			set{this.NativeTable.background = (value != null) ? value.ToString() : null;}
		}
		public Color BackgroundColor
		{
			get{return HtmlDocument.ColorFromObject(this.NativeTable.bgColor);}
			set{this.NativeTable.bgColor = HtmlDocument.ColorToInteger(value);}
		}
		public int Border
		{
			// A border value that does not parse as an integer reads as 0.
			get{int result; bool success = int.TryParse((string)this.NativeTable.border, out result); if(!success){result = 0;}return result;}
			set{this.NativeTable.border = value.ToString();}
		}
		public Color BorderColor
		{
			get{return HtmlDocument.ColorFromObject(this.NativeTable.borderColor);}
			set{this.NativeTable.borderColor = HtmlDocument.ColorToInteger(value);}
		}
		
		/// <summary>
		/// Takes only the number from the attribute: "50%" gives 50 and "12" gives 12, while
		/// missing or unparsable values give 0. The unit comes from the matching ...Unit property.
		/// </summary>
		public int CellPadding
		{get {int value; HtmlUtilities.StringToSizeUnit(this.NativeTable.cellPadding as string, out value); return value;}}
		public SizeUnit CellPaddingUnit
		{get {return HtmlUtilities.StringToSizeUnit(this.NativeTable.cellPadding as string);}}
		public int CellSpacing
		{get {int value; HtmlUtilities.StringToSizeUnit(this.NativeTable.cellSpacing as string, out value); return value;}}
		public SizeUnit CellSpacingUnit
		{get{return HtmlUtilities.StringToSizeUnit(this.NativeTable.cellSpacing as string);}}
		
		public int ColumnCount
		{get{return this.NativeTable.cols;}}
		
		/// <summary>
		/// Width and Height split the attribute the same way: the number comes from the string, and
		/// the unit (Pixel or Percentage) depends on a trailing percent sign.
		/// </summary>
		public int Width
		{get {int value; HtmlUtilities.StringToSizeUnit(this.NativeTable.width as string, out value); return value;}}
		public SizeUnit WidthUnit
		{get{return HtmlUtilities.StringToSizeUnit(this.NativeTable.width as string);}}
		public int Height
		{get {int value; HtmlUtilities.StringToSizeUnit(this.NativeTable.height as string, out value); return value;}}
		public SizeUnit HeightUnit
		{get {return HtmlUtilities.StringToSizeUnit(this.NativeTable.height as string);}}

		/// <summary>
		/// The native object must implement all three table interfaces, or a cast throws
		/// InvalidCastException before base initialization runs.
		/// </summary>
		public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			this.mIHTMLTable = (mshtml.IHTMLTable)nativeObject;
			this.mIHTMLTable2 = (mshtml.IHTMLTable2)nativeObject;
			this.mIHTMLTable3 = (mshtml.IHTMLTable3)nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}
		/// <summary>
		/// On explicit disposal, the three interface references are cleared and the base is
		/// disposed while SyncRoot is held; otherwise only the base is disposed.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				lock(this.SyncRoot){this.mIHTMLTable = null; this.mIHTMLTable2 = null; this.mIHTMLTable3 = null; base.Dispose(disposing);}
			}
			else
			{
				base.Dispose(disposing);
			}
		}
		
		/// <summary>
		/// Writes, for example, "80%" for (80, Percentage) or "80" for a pixel width.
		/// </summary>
		public void SetWidth(int width, SizeUnit unit)
		{
			this.NativeTable.width = HtmlUtilities.SizeUnitToString(unit, width);
		}
		public void SetHeight(int height, SizeUnit unit)
		{
			this.NativeTable.height = HtmlUtilities.SizeUnitToString(unit, height);
		}
		public void SetCellPadding(int padding, SizeUnit unit)
		{
			this.NativeTable.cellPadding = HtmlUtilities.SizeUnitToString(unit, padding);
		}
		public void SetCellSpacing(int spacing, SizeUnit unit)
		{
			this.NativeTable.cellSpacing = HtmlUtilities.SizeUnitToString(unit, spacing);
		}
		
		/// <summary>
		/// First clears the schema on every cached row and cell and drops the cache, then detaches
		/// and disposes every section target and empties the list. Throws InvalidOperationException
		/// if a cached row or cell is not an HtmlTableRowElement or HtmlTableCellElement; rows
		/// already handled stay cleared and the cache is kept.
		/// </summary>
		public void ClearTableSchema()
		{
			if(this.mTableSchemaMatchingCache != null)
			{
				foreach(TableMatchCacheRow row in this.mTableSchemaMatchingCache.Rows)
				{
					HtmlTableRowElement t = row.Row as HtmlTableRowElement;
					if(t == null){throw new InvalidOperationException("ClearTableSchema cannot be called when using an out of process table proxy.");}
					t.RowSchema = null;
					foreach(TableMatchCacheCell cell in row.Cells)
					{
						HtmlTableCellElement c = cell.Cell as HtmlTableCellElement;
						if(c == null){throw new InvalidOperationException("ClearTableSchema cannot be called when using an out of process table proxy.");}
						c.CellSchema = null;
					}
				}
				this.mTableSchemaMatchingCache = null;
			}
			foreach(TableSectionTarget val in this.TableSectionTargets)
			{
				this.DetachTableSection(val);
				val.Dispose();
			}
			this.TableSectionTargets.Clear();
		}
		/// <summary>
		/// Detaches the section's control if it is attached, then goes depth-first into nested
		/// section targets, disposing each one. Finally it clears the section's target list and
		/// disposes the section; child targets that are not sections are only removed from the
		/// list.
		/// </summary>
		private void DetachTableSection(TableSectionTarget tableSection)
		{
			if(tableSection.IsAttached)
			{tableSection.Control.Detach();}
			foreach(ITarget target in tableSection.Targets)
			{
				TableSectionTarget ss = target as TableSectionTarget;
				if(ss != null)
				{
					this.DetachTableSection(ss);
					ss.Dispose();
				}
			}
			tableSection.Targets.Clear();
			tableSection.Dispose();
		}
		/// <summary>
		/// TableSection controls get this table's section list as their targets; every other
		/// control falls back to the base lookup.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override ICollection GetTargets(IControl control)
		{
			if(control is Controls.TableSection){return this.TableSectionTargets;}
			return base.GetTargets(control);
		}
		#endregion
	}
}
