/*
 * Wraps a native MSHTML table row for the adapter, exposing its cells, alignment, colours, indexes
 * and height, and holding the per-row state used by table schema matching. Initialize casts the
 * native object to three row interfaces before base initialization, and Dispose clears them under
 * SyncRoot. The parent target is found through the owning HtmlTableElement's section targets,
 * falling back to the usual element parent when no attached section claims the row. Index and
 * SectionIndex catch native errors and report -1 instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Drawing;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.WebBase;

namespace RaltaRix.Adapters.Web
{
	[Designer("RaltaRix.Adapters.Web.Design.HtmlTableRowElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxItem(false), ToolboxBitmap(typeof(TableRow))]
	public class HtmlTableRowElement : HtmlElement, IHtmlTableRow, IHtmlTableItem
	{
		#region Properties		
		private mshtml.IHTMLTableRow mIHTMLTableRow;
		[Browsable(false)]
		public mshtml.IHTMLTableRow NativeTableRow
		{get {if(IsDisposed){throw new ObjectDisposedException(this.GetType().Name);} return mIHTMLTableRow;}}
		private mshtml.IHTMLTableRow2 mIHTMLTableRow2;
		[Browsable(false)]
		public mshtml.IHTMLTableRow2 NativeTableRow2
		{get {if(IsDisposed){throw new ObjectDisposedException(this.GetType().Name);} return mIHTMLTableRow2;}}
		private mshtml.IHTMLTableRow3 mIHTMLTableRow3;
		[Browsable(false)]
		public mshtml.IHTMLTableRow3 NativeTableRow3
		{get {return mIHTMLTableRow3;}}
		
		[Browsable(false)]
		public HtmlElementCollection Cells
		{get {return this.GetCells();}}
		[Browsable(false)]
		IIndexedCollection IHtmlTableRow.Cells
		{get {return this.GetCells();}}
		
		/// <summary>
		/// Moves onto the process thread through a cached delegate when needed, as the table's
		/// GetCells does, then wraps this row's own cells collection. A null native collection
		/// gives an empty collection.
		/// </summary>
		protected virtual HtmlElementCollection GetCells()
		{
			if(this.Process.InvokeRequired)
			{
				if(this.mGetCellsDelegate == null){this.mGetCellsDelegate = new HtmlObject.GetElementCollectionDelegate(this.GetCells);}
				return this.Process.Invoke(this.mGetCellsDelegate, null) as HtmlElementCollection;
			}
			try
			{
				HtmlElementCollection result;
				mshtml.IHTMLElementCollection nativeCells = this.NativeTableRow.cells;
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
		
		public HorizontalAlignment HorizontalAlignment
		{
			get{return HtmlUtilities.StringToHorizontalAlignment(this.NativeTableRow.align);}
			set{this.NativeTableRow.align = HtmlUtilities.HorizontalAlignmentToString(value);}
		}
		
		public VerticalAlignment VerticalAlignment
		{
			get{return HtmlUtilities.StringToVerticalAlignment(this.NativeTableRow.vAlign);}
			set{this.NativeTableRow.vAlign = HtmlUtilities.VerticalAlignmentToString(value);}
		}
		
		public Color BackgroundColor
		{
			get{return HtmlDocument.ColorFromObject(this.NativeTableRow.bgColor);}
			set{this.NativeTableRow.bgColor = HtmlDocument.ColorToInteger(value);}
		}
		public Color BorderColor
		{
			get{return HtmlDocument.ColorFromObject(this.NativeTableRow.borderColor);}
			set{this.NativeTableRow.borderColor = HtmlDocument.ColorToInteger(value);}
		}

		/// <summary>
		/// The row's position in the whole table, or -1 if the native read fails; the failure is
		/// traced as a warning and published rather than thrown.
		/// </summary>
		public int Index
		{
			get
			{
				try
				{
					return this.NativeTableRow.rowIndex;
				}
				catch(Exception ex)
				{
					Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, this, "HtmlTableRowElement.get_Index: Exception getting NativeTableRow.rowIndex. Returning invalid index of -1.");
					RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
					return -1;
				}
			}
		}
		/// <summary>
		/// The row's position within its own thead, tbody or tfoot section, or -1 if the native
		/// read fails, with the same tracing as Index.
		/// </summary>
		public int SectionIndex
		{
			get
			{
				try
				{
					return this.NativeTableRow.sectionRowIndex;
				}
				catch(Exception ex)
				{
					Diagnostic.TraceWarning(TraceCategory.WEB, this.Adapter, this, "HtmlTableRowElement.get_SectionIndex: Exception getting NativeTableRow.sectionRowIndex. Returning invalid index of -1.");
					RaltaRix.Diagnostics.Diagnostic.PublishException(ex);
					return -1;
				}
			}
		}
		/// <summary>
		/// Reads through NativeTableRow2: "30%" gives 30 (HeightUnit reports Percentage), and
		/// non-numeric or missing values give 0.
		/// </summary>
		public int Height
		{get {int value; HtmlUtilities.StringToSizeUnit(this.NativeTableRow2.height as string, out value); return value;}}
		public SizeUnit HeightUnit
		{get {return HtmlUtilities.StringToSizeUnit(this.NativeTableRow2.height as string);}}
		
		[Browsable(false)]
		public HtmlTableElement TableElement
		{
			get
			{				
				// Walks up the Parent chain to the nearest enclosing HtmlTableElement, passing
				// over elements in between such as a tbody; gives null if there is none.
				HtmlElement element = this.Parent;
				while(element != null && !(element is HtmlTableElement)){element = element.Parent;}
				return element as HtmlTableElement;
			}
		}
		
		/// <summary>
		/// DataCells and MatchCells are created lazily, so they are never null.
		/// </summary>
		private IList<HtmlTableCellElement> mDataCells;
		[Browsable(false)]
		public IList<HtmlTableCellElement> DataCells
		{[DebuggerStepThrough]get{if(this.mDataCells == null){this.mDataCells = new List<HtmlTableCellElement>();}return this.mDataCells;}}
		private IList<HtmlTableCellElement> mMatchCells;
		[Browsable(false)]
		public IList<HtmlTableCellElement> MatchCells
		{[DebuggerStepThrough]get{if(this.mMatchCells == null){this.mMatchCells = new List<HtmlTableCellElement>();}return this.mMatchCells;}}
		/// <summary>
		/// Set to null by HtmlTableElement.ClearTableSchema.
		/// </summary>
		private TableSchemaRow mRowSchema;
		[Browsable(false)]
		public TableSchemaRow RowSchema
		{[DebuggerStepThrough]get{return this.mRowSchema;}[DebuggerStepThrough]set{this.mRowSchema = value;}}
		#endregion
		
		#region Methods
		/// <summary>
		/// Uses the row's table-wide Index to ask the enclosing table for its section, and returns
		/// that section only when it is attached. Any exception, including a null TableElement when
		/// no table encloses the row, is traced at verbose level, and the base parent target is
		/// returned instead.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override ITarget ParentTarget
		{
			[DebuggerStepThrough]
			get
			{
				try
				{
					TableSectionTarget section = this.TableElement.GetParentForRow(this.Index);
					if(section != null && section.IsAttached)
					{
						return section;
					}
				}
				catch(Exception ex)
				{
					Diagnostic.TraceVerbose(TraceCategory.WEB, this.Adapter, this, string.Format("HtmlTableRowElement.ParentTarget.get - Exception:{0}", ex.Message));
				}
				return base.ParentTarget;
			}
		}
		
		/// <summary>
		/// The native object must implement all three row interfaces, or a cast throws before base
		/// initialization runs.
		/// </summary>
		public override void Initialize(RaltaRix.Adapters.Windows.IWindowsAdapter adapter, RaltaRix.Adapters.Windows.IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			this.mIHTMLTableRow = (mshtml.IHTMLTableRow)nativeObject;
			this.mIHTMLTableRow2 = (mshtml.IHTMLTableRow2)nativeObject;
			this.mIHTMLTableRow3 = (mshtml.IHTMLTableRow3)nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}
		protected override void Dispose(bool disposing)
		{
			if(disposing)
			{
				lock(this.SyncRoot){this.mIHTMLTableRow = null; this.mIHTMLTableRow2 = null; this.mIHTMLTableRow3 = null; base.Dispose(disposing);}
			}
			else
			{
				base.Dispose(disposing);
			}
		}
		
		/// <summary>
		/// Writes, for example, "25%" for (25, Percentage) or "25" for pixels, through the second
		/// row interface.
		/// </summary>
		public void SetHeight(int height, SizeUnit unit)
		{
			this.NativeTableRow2.height = HtmlUtilities.SizeUnitToString(unit, height);
		}
		#endregion
	}
}
