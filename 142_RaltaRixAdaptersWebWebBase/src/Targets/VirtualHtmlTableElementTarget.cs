/*
 * Wraps a native table object and forwards alignment, background, border, padding, spacing and
 * size properties to it. It also exposes the table's cells and rows as VirtualHtmlCollection
 * wrappers. Initialize stores the table interface taken from the supplied controls, and every
 * member then reaches it through NativeTable, which throws after disposal. The numeric setters for
 * border, padding, spacing, width and height first read the matching unit from the native side,
 * then write the new number with that unit; the SetX methods take an explicit unit instead. Cells
 * and Rows are marshalled to the owning thread through SynchronizeInvoke before the native call is
 * made.
 */
using RaltaRix.Virtual.Web;
using RaltaRix.Diagnostics;
using Torrovio.Exceptions;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.WebBase.Controls;
using System.ComponentModel;
using System.Drawing;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	///<summary>
	///A wrapper class around a COM-visible native html table element.
	///</summary>
	///<seealso cref="RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlElementTarget"/>
	///<seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableElementTarget"/>
	///<remarks>This object provides a number of properties associated with tables not found at the element level.</remarks>
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlTableElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[System.Drawing.ToolboxBitmap(typeof(Table))]
	[ToolboxItem(false)]
	public class VirtualHtmlTableElementTarget : VirtualHtmlElementTarget, IHtmlTargets.IHtmlTableElementTarget
	{
		/// <summary>
		/// Holds the native table interface set in Initialize; Dispose(true) clears it back to
		/// null.
		/// </summary>
		private RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableElement mIHTMLTable;
		/// <summary>
		/// One delegate type serves both GetCells and GetRows, since both take no parameters and
		/// return a VirtualHtmlCollection.
		/// </summary>
		private delegate VirtualHtmlCollection VirtualHtmlTableElementTargetGetCollection_Delegate();
		/// <summary>
		/// Created on the first cross-thread GetCells call and reused afterwards; mGetRowsDelegate
		/// does the same for GetRows.
		/// </summary>
		private VirtualHtmlTableElementTargetGetCollection_Delegate mGetCellsDelegate;
		private VirtualHtmlTableElementTargetGetCollection_Delegate mGetRowsDelegate;

		///<seealso cref="RaltaRix.Adapters.Targets.ITarget.VirtualClassName"/>
		public override string VirtualClassName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return "HTMLTableElement"; }
		}

		/// <summary>
		/// Provides the underlying native tableElement object.
		/// </summary>
		/// <seealso cref="RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableElement"/>
		///<value>In .NET 1.x hosts, a 'System.__ComObject', otherwise a proxy to the type supporting the same interface</value>
		///<see cref="Control.NativeObject"/>
		///<remarks>
		///This property cannot be set.
		///All other prefixed 'Native' properties work in a similar way. (ptr indicates property with this type of capability)
		///
		///	<ptr>RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlTableCellElementTarget.NativeTableCell</ptr>
		///	<ptr>RaltaRix.Adapters.Virtual.Controls.Control.NativeControl</ptr>
		///	<ptr>RaltaRix.Adapters.Targets.ObjectEventBase.NativeElement</ptr>
		///	<ptr>RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlCollectionElementTarget.NativeCollection</ptr>
		///	<ptr>RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlElementTarget.NativeElement</ptr>
		///	<ptr>RaltaRix.Adapters.Web.WebBase.Browsing.HostBrowser.NativeWindow</ptr>
		///	<ptr>RaltaRix.Adapters.Web.WebBase.Page.VirtualHtmlDocumentElementTarget.NativeDocument</ptr>
		///	<ptr>RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlTableCellElementTarget.NativeTableCell</ptr>
		///	<ptr>RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlTableElementTarget.NativeTable</ptr>
		///	<ptr>RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlTableRowElementTarget.NativeTableRow</ptr>
		///	<ptr>RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlTextElementTarget.NativeText</ptr>
		/// </remarks>
		[Browsable(false)]
		public RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableElement NativeTable
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// All table members route through here, so once the target is disposed they throw
				// ObjectDisposedException rather than reach the native table.
				if (IsDisposed)
					throw new System.ObjectDisposedException(GetType().Name);

				return mIHTMLTable;
			}
		}

		/// <summary>
		/// Gets the collection of cells in the table.
		/// </summary>
		/// <remarks>This property is thread bound to the control.</remarks>
		[Browsable(false)]
		public VirtualHtmlCollection Cells
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return GetCells(); }
		}

		/// <summary>
		/// Gets the collection of rows in the table.
		/// </summary>
		/// <remarks>This property is thread bound to the control.</remarks>
		[Browsable(false)]
		public VirtualHtmlCollection Rows
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return GetRows(); }
		}

		///<summary>
		///Gets or sets the horizontal alignment of table cells.
		///</summary>
		public HorizontalAlignment HorizontalAlignment
		{
			get 
			{
				string val = NativeTable.GetAlign(ref mObjectId);
				// The native align text is parsed with Left as the default handed to ParseEnum;
				// the setter writes the enum member name.
				return (HorizontalAlignment)HtmlUtilities.ParseEnum(typeof(HorizontalAlignment), HorizontalAlignment.Left, val, this);
			}
			set { NativeTable.SetAlign(ref mObjectId, value.ToString()); }
		}

		/// <summary>
		/// Gets or sets the background image of the table.
		/// </summary>
		public System.Uri BackgroundImage
		{
			get
			{
				System.Uri uri = null;
				string val = NativeTable.GetBackgroundImage(ref mObjectId);
				if (val != null)
					uri = new System.Uri(new System.Uri(Document.Url), val);
				return uri;
			}
			set { NativeTable.SetBackgroundImage(ref mObjectId, value == null ? null : value.ToString()); }
		}

		///<summary>
		///Gets or sets the background color of the table.
		///</summary>
		public Color BackgroundColor
		{
			// Unrecognised color text, such as a hex value, gives a Color that is not a known
			// color.
			get { return Color.FromName(NativeTable.GetBackgroundColor(ref mObjectId)); }
			set { NativeTable.SetBackgroundColor(ref mObjectId, HtmlUtilities.FixColorName(value)); }
		}

		///<summary>
		///Gets or sets the width of the table's border.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.BorderUnit"/>
		///<remarks>BorderUnit gives the type of sizing this value represents.</remarks>
		public int Border
		{
			get { return NativeTable.GetBorder(ref mObjectId); }
			// Reads BorderUnit from the native side first, then writes the new number with that
			// unit, so the existing unit is kept. If the border currently has unit U, Border = 5
			// writes SizeUnitToString(U, 5). Use SetBorder to change the unit.
			set { NativeTable.SetBorder(ref mObjectId, HtmlUtilities.SizeUnitToString(BorderUnit, value)); }
		}

		///<summary>
		///Gets the size unit measurement for border.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.Border"/>
		public SizeUnit BorderUnit
		{
			get 
			{
				string size = NativeTable.GetBorderUnit(ref mObjectId);
				// Pixel is the default ParseEnum receives for the unit text; the padding, spacing,
				// width and height unit getters below work the same way.
				return (SizeUnit)HtmlUtilities.ParseEnum(typeof(SizeUnit), SizeUnit.Pixel, size, this);
			}
		}

		///<summary>
		///Gets or sets the color of the table's border.
		///</summary>
		public Color BorderColor
		{
			get { return Color.FromName(NativeTable.GetBorderColor(ref mObjectId)); }
			set { NativeTable.SetBorderColor(ref mObjectId, HtmlUtilities.FixColorName(value)); }
		}

		///<summary>
		///Gets or sets the size of the cell padding.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.CellPaddingUnit"/>
		///<remarks>CellPaddingUnit gives the type of sizing this value represents.</remarks>
		public int CellPadding
		{
			get { return NativeTable.GetCellPadding(ref mObjectId); }
			// Same read-unit-then-write pattern as Border: two native calls, and the current cell
			// padding unit is preserved.
			set { NativeTable.SetCellPadding(ref mObjectId, HtmlUtilities.SizeUnitToString(CellPaddingUnit, value)); }
		}

		///<summary>
		///Gets the size unit measurement for cell padding.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.CellPadding"/>
		public SizeUnit CellPaddingUnit
		{
			get 
			{
				string size = NativeTable.GetCellPaddingUnit(ref mObjectId);
				return (SizeUnit)HtmlUtilities.ParseEnum(typeof(SizeUnit), SizeUnit.Pixel, size, this);
			}
		}

		///<summary>
		///Gets or sets the value of the cell spacing.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.CellSpacingUnit"/>
		///<remarks>CellSpacingUnit gives the type of sizing this value represents.</remarks>
		public int CellSpacing
		{
			get { return NativeTable.GetCellSpacing(ref mObjectId); }
			// Same read-unit-then-write pattern, preserving the current cell spacing unit.
			set { NativeTable.SetCellSpacing(ref mObjectId, HtmlUtilities.SizeUnitToString(CellSpacingUnit, value)); }
		}

		///<summary>
		///Gets the size unit measurement for cell spacing.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.CellSpacing"/>
		public SizeUnit CellSpacingUnit
		{
			get 
			{
				string size = NativeTable.GetCellSpacingUnit(ref mObjectId);
				return (SizeUnit)HtmlUtilities.ParseEnum(typeof(SizeUnit),SizeUnit.Pixel, size, this);
			}
		}

		///<summary>
		///Returns the number of columns in the row with the most columns in the table.
		///</summary>
		public int ColumnCount
		{
			get { return NativeTable.GetColumnCount(ref mObjectId); }
		}

		///<summary>
		///Gets or sets the width of the table.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.WidthUnit"/>
		///<remarks>WidthUnit gives the type of sizing this value represents.</remarks>
		public override int Width
		{
			get { return NativeTable.GetHtmlWidth(ref mObjectId); } 
			// The current WidthUnit is kept when the number is written, whereas the cell target's
			// Width has no setter at all; SetWidth changes number and unit together.
			set { NativeTable.SetHtmlWidth(ref mObjectId, HtmlUtilities.SizeUnitToString(WidthUnit, value)); }
		}

		///<summary>
		///Gets the size unit measurement for width.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.Width"/>
		public SizeUnit WidthUnit
		{
			get
			{
				string size = NativeTable.GetWidthUnit(ref mObjectId);
				return (SizeUnit)HtmlUtilities.ParseEnum(typeof(SizeUnit), SizeUnit.Pixel, size, this);		
			}
		}

		///<summary>
		///Gets or sets the height of the table.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.HeightUnit"/>
		///<remarks>HeightUnit gives the type of sizing this value represents.</remarks>
		public override int Height
		{
			get { return NativeTable.GetHtmlHeight(ref mObjectId); } 
			// The current HeightUnit is kept when the number is written, whereas the cell target's
			// Height setter sends the bare number.
			set { NativeTable.SetHtmlHeight(ref mObjectId, HtmlUtilities.SizeUnitToString(HeightUnit, value)); }
		}

		///<summary>
		///Gets the size unit measurement for height.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.Height"/>
		public SizeUnit HeightUnit
		{
			get
			{
				string size = NativeTable.GetHeightUnit(ref mObjectId);
				return (SizeUnit)HtmlUtilities.ParseEnum(typeof(SizeUnit), SizeUnit.Pixel, size, this);
			}
		}

		///<summary>
		/// Cells method getter.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.Cells"/>
		///<seealso cref="RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlCollection"/>
		protected virtual VirtualHtmlCollection GetCells()
		{
			// thread bound
			if (SynchronizeInvoke.InvokeRequired)
			{
				// Off the owning thread the method re-invokes itself through SynchronizeInvoke. On
				// that thread InvokeRequired is false, so the second pass falls through to the
				// native call. The delegate is built once and cached here.
				if (mGetCellsDelegate == null)
					mGetCellsDelegate = new VirtualHtmlTableElementTargetGetCollection_Delegate(GetCells);
				// Invoke gets null arguments because GetCells takes none; the result is cast with
				// as, so a return that is not a VirtualHtmlCollection becomes null.
				return SynchronizeInvoke.Invoke(mGetCellsDelegate, null) as VirtualHtmlCollection;
			}

			try
			{
				// A null native collection maps to VirtualHtmlCollection.Empty, so this path never
				// returns null; otherwise a fresh wrapper is built around the native collection
				// together with the target's Browser.
				RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlCollection cells = NativeTable.GetCells(ref mObjectId);

				return cells != null
					? new VirtualHtmlCollection(cells, Browser, false)
					: VirtualHtmlCollection.Empty;
			}
			catch (System.Exception e)
			{
				// The exception is published for diagnostics and then rethrown with a bare throw,
				// which keeps the original stack trace.
				Diagnostic.PublishException(e);
				throw;
			}
		}

		///<summary>
		/// Rows method getter.
		///</summary>
		///<seealso cref="VirtualHtmlTableElementTarget.Rows"/>
		///<seealso cref="RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlCollection"/>
		protected virtual VirtualHtmlCollection GetRows()
		{
			// thread bound
			if (SynchronizeInvoke.InvokeRequired)
			{
				// Uses the same thread marshalling as GetCells, with its own cached delegate.
				if (mGetRowsDelegate == null)
					mGetRowsDelegate = new VirtualHtmlTableElementTargetGetCollection_Delegate(GetRows);

				return SynchronizeInvoke.Invoke(mGetRowsDelegate, null) as VirtualHtmlCollection;
			}

			try
			{
				// Null rows map to VirtualHtmlCollection.Empty, and failures are published and
				// rethrown just as in GetCells.
				RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlCollection rows = NativeTable.GetRows(ref mObjectId);

				return rows != null
					? new VirtualHtmlCollection(rows, Browser, false)
					: VirtualHtmlCollection.Empty;
			}
			catch (System.Exception e)
			{
				Diagnostic.PublishException(e);
				throw;
			}
		}

		///<see cref="Control.Detach()"/>
		public override void Detach()
		{
			if (Control != null)
				Control.ForwardObjectExplorerEvent = false;

			if (Control != null)
				Control.ForwardObjectExplorerEvent = true;

			base.Detach();
		}

		/// <summary>
		/// Initializes the virtual control.
		/// </summary>
		/// <seealso cref="VirtualHtmlTableElementTarget.NativeTable"/>
		/// <seealso cref="Control.Initialize"/>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// The first entry implementing the table interface wins; a null array makes foreach
			// throw NullReferenceException.
			foreach (object control in virtualControls)
			{
				if (control is RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableElement)
				{
					mIHTMLTable = (RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableElement)control;
					break;
				}
			}
			// The throw only happens while the field is still null, so a repeated Initialize
			// without a table entry keeps the earlier table.
			if (mIHTMLTable == null)
				throw new BaseApplicationException("IVirtualHtmlTableElement not found in virtualControls list");

			// The field is set before base.Initialize runs, so members reached from the base can
			// already use NativeTable.
			base.Initialize(uri, virtualControls, container);
		}

		/// <see cref="Control.Dispose()"/>
		/// <seealso cref="System.IDisposable.Dispose"/>
		protected override void Dispose(bool disposing)
		{
			// On explicit disposal, clearing the field and the base disposal both run inside one
			// lock on SyncRoot, so other code that locks SyncRoot sees neither step half done. The
			// other path skips the lock and leaves the field set.
			if (disposing)
			{
				lock (SyncRoot)
				{
					mIHTMLTable = null;
					base.Dispose(disposing);
				}
			}
			else
				base.Dispose(disposing);
		}

		///<summary>
		///Sets the width in value and unit format.
		///</summary>
		public void SetWidth(int width, SizeUnit unit)
		{
			// Writes number and unit in one native call via SizeUnitToString, unlike the Width
			// setter, which reuses the current unit.
			NativeTable.SetHtmlWidth(ref mObjectId, HtmlUtilities.SizeUnitToString(unit, width));
		}

		///<summary>
		///Sets the height in value and unit format.
		///</summary>
		public void SetHeight(int height, SizeUnit unit)
		{
			NativeTable.SetHtmlHeight(ref mObjectId, HtmlUtilities.SizeUnitToString(unit, height));
		}

		///<summary>
		///Sets the cell padding in value and unit format.
		///</summary>
		public void SetCellPadding(int padding, SizeUnit unit)
		{
			// SetCellPadding, SetCellSpacing and SetBorder follow the same explicit-unit pattern,
			// while their matching properties keep the existing unit instead.
			NativeTable.SetCellPadding(ref mObjectId, HtmlUtilities.SizeUnitToString(unit, padding));
		}

		///<summary>
		///Sets the cell spacing in value and unit format.
		///</summary>
		public void SetCellSpacing(int spacing, SizeUnit unit)
		{
			NativeTable.SetCellSpacing(ref mObjectId, HtmlUtilities.SizeUnitToString(unit, spacing));
		}

		///<summary>
		///Sets the border in value and unit format.
		///</summary>
		public void SetBorder(int border, SizeUnit unit)
		{
			NativeTable.SetBorder(ref mObjectId, HtmlUtilities.SizeUnitToString(unit, border));
		}
	}
}
