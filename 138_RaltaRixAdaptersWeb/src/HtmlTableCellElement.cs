/*
 * Wraps a native HTML table cell and maps its attributes to typed values. The noWrap flag becomes
 * WrapText, and the background becomes an absolute Uri. Colours and alignment go through the
 * HtmlDocument and HtmlUtilities converters, while width and height are split into a number and a
 * SizeUnit. The owning row and table are found by walking up the Parent chain rather than from the
 * native cell. CellSchema is stored only on this wrapper and is never read from or written to the
 * native element.
 */
#define USE_TRACE

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;

using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.Design;
using Design=RaltaRix.Adapters.Web.Design;
using mshtml;
using RaltaRix.Adapters.Web.WebBase;
using HorizontalAlignment = RaltaRix.Adapters.Web.WebBase.HorizontalAlignment;

namespace RaltaRix.Adapters.Web
{
	[Designer("RaltaRix.Adapters.Web.Design.HtmlTableCellElementDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[ToolboxBitmap(typeof(Controls.TableCell))]
	[ToolboxItem(false)]
	public class HtmlTableCellElement : HtmlElement, IHtmlTableCell, IHtmlTableItem
	{
		#region Properties

		#region Native Object

		[Browsable(false)]
		public IHTMLTableCell NativeTableCell 
		{ 
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);

				return mIHTMLTableCell;
			}
		}

		private IHTMLTableCell mIHTMLTableCell;

		[Browsable(false)]
		public IHTMLTableCell2 NativeTableCell2
		{
			get
			{
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);

				return mIHTMLTableCell2;
			}
		}

		private IHTMLTableCell2 mIHTMLTableCell2;
		#endregion

		public bool WrapText
		{
			// WrapText is the inverse of the native noWrap flag, in both directions.
			get { return (!NativeTableCell.noWrap); }
			set { NativeTableCell.noWrap = !value; }
		}

		public int ColumnSpan
		{
			get { return NativeTableCell.colSpan;}
			set { NativeTableCell.colSpan = value; }
		}

		public int RowSpan
		{
			get { return NativeTableCell.rowSpan; }
			set { NativeTableCell.rowSpan = value; }
		}

		public Uri BackgroundImage
		{
			get 
			{ 
				Uri uri = null;
				// A relative background is resolved against the document URL; no background gives
				// null, and setting null clears it.
				if(NativeTableCell.background != null)
					uri = new Uri(this.Document.Url, NativeTableCell.background);
				return uri;
			}
			set { NativeTableCell.background = value != null ? value.ToString() : null; }
		}

		public Color BackgroundColor
		{
			get { return HtmlDocument.ColorFromObject(NativeTableCell.bgColor); }
			set { NativeTableCell.bgColor = HtmlDocument.ColorToInteger(value); }
		}

		public Color BorderColor
		{
			get { return HtmlDocument.ColorFromObject(NativeTableCell.borderColor); }
			set { NativeTableCell.borderColor = HtmlDocument.ColorToInteger(value); }
		}

		public HorizontalAlignment HorizontalAlignment
		{
			get { return HtmlUtilities.StringToHorizontalAlignment(NativeTableCell.align); }
			set { NativeTableCell.align = HtmlUtilities.HorizontalAlignmentToString(value); }
		}

		public VerticalAlignment VerticalAlignment
		{
			get { return HtmlUtilities.StringToVerticalAlignment(NativeTableCell.vAlign); }
			set { NativeTableCell.vAlign = HtmlUtilities.VerticalAlignmentToString(value); }
		}

		public int Index
		{
			get 
			{
				// Failures reading cellIndex are traced and published, and then -1 is returned
				// instead of throwing.
				try
				{
					return NativeTableCell.cellIndex;
				}
				catch (Exception e)
				{
					Diagnostic.TraceWarning(
						TraceCategory.WEB,
						this.Adapter,
						this,
						"HtmlTableCellElement.get_Index: Exception getting NativeTableCell.cellIndex. Returning invalid index of -1.");
					Diagnostic.PublishException(e, null);
					return -1;
				}
			}
		}

		public int Width
		{
			get
			{
				// StringToSizeUnit returns the unit and yields the number through its out
				// parameter; Width keeps the number and WidthUnit keeps the unit, both from the
				// same attribute. A width that is not a string reaches the parser as null, through
				// the as cast.
				int width = 0;
				HtmlUtilities.StringToSizeUnit(NativeTableCell.width as string, out width);
				return width;
			}
		}

		public SizeUnit WidthUnit
		{
			get
			{
				return HtmlUtilities.StringToSizeUnit(NativeTableCell.width as string);
			}
		}

		public int Height
		{
			get
			{
				int height = 0;
				// Height parses the height attribute the same way Width parses width.
				HtmlUtilities.StringToSizeUnit(NativeTableCell.height as string, out height);
				return height;
			}
		}

		public SizeUnit HeightUnit
		{
			get
			{
				return HtmlUtilities.StringToSizeUnit(NativeTableCell.height as string);
			}
		}

		[Browsable(false)]
		public HtmlTableElement TableElement
		{
			get
			{
				HtmlTableElement	tblElement = null;
				// The table is taken from the enclosing row, so a cell with no row ancestor gives
				// null.
				HtmlTableRowElement tblRow = this.TableRowElement;
				if(tblRow != null)
					tblElement = tblRow.TableElement;

				return tblElement;
			}
		}

		public HtmlTableRowElement TableRowElement
		{
			get
			{
				HtmlElement	parent = this.Parent;
				// Climbs past any intermediate elements until a row is found; reaching the top
				// yields null.
				while(parent != null && !(parent is HtmlTableRowElement))
					parent = parent.Parent;

				return parent as HtmlTableRowElement;
			}
		}

		[Browsable(false)]
		public TableSchemaCell CellSchema
		{
			[DebuggerStepThrough]
			get { return mCellSchema; }
			[DebuggerStepThrough]
			set { mCellSchema = value; }
		}
		private TableSchemaCell mCellSchema;
		#endregion

		#region Initialization

		public override void Initialize(IWindowsAdapter adapter, IWindowsProcess process, InternetExplorerServer server, HtmlBrowser browser, HtmlDocument document, object nativeObject)
		{
			// Both native interfaces must be supported, or the cast throws before base
			// initialization runs.
			mIHTMLTableCell = (IHTMLTableCell)nativeObject;
			mIHTMLTableCell2 = (IHTMLTableCell2)nativeObject;
			base.Initialize(adapter, process, server, browser, document, nativeObject);
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Native references are cleared under SyncRoot on the disposing path only;
				// afterwards the native getters throw ObjectDisposedException.
				lock (SyncRoot)
				{
					mIHTMLTableCell = null;
					mIHTMLTableCell2 = null;
					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}
		#endregion

		public void SetWidth(int width, SizeUnit unit)
		{
			// The width and its unit are combined into the single native width attribute by
			// SizeUnitToString.
			NativeTableCell.width = HtmlUtilities.SizeUnitToString(unit, width);
		}

		public void SetHeight(int height, SizeUnit unit)
		{
			NativeTableCell.height = HtmlUtilities.SizeUnitToString(unit, height);
		}
	}

}
