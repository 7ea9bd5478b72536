/*
 * Wraps a native table cell object behind the element-target API and forwards every cell property
 * read and write to that object. Initialize must run first: it picks the cell interface out of the
 * supplied controls and stores it. Every property then reaches that interface through
 * NativeTableCell, which throws once the target is disposed. Each native call passes the inherited
 * mObjectId by reference. Text returned by the native side is turned into Uri, Color and enum
 * values. The parent row and table are found by walking up the Parent chain, and Dispose releases
 * the native cell before the base disposal runs.
 */
using RaltaRix.Virtual.Web;
using Torrovio.Exceptions;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.WebBase.Controls;
using System;
using System.ComponentModel;
using System.Drawing;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	/// <summary>
	/// A wrapper class around a COM-visible native html element object.
	/// This element wraps the native html table cell element object.
	/// </summary>
	///<seealso cref="RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlElementTarget"/>
	///<seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableCellElementTarget"/>
	///<remarks>This object provides certain properties that apply only to table cell object elements. The natively implemented object of this element posses this capability. </remarks>
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlTableCellElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[System.Drawing.ToolboxBitmap(typeof(TableCell))]
	[ToolboxItem(false)]
	public class VirtualHtmlTableCellElementTarget : VirtualHtmlElementTarget, IHtmlTargets.IHtmlTableCellElementTarget
	{
		/// <summary>
		/// Holds the native cell interface chosen in Initialize and stays null until then, so using
		/// a property before Initialize dereferences null.
		/// </summary>
		private RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableCellElement mIHTMLTableCell;

		///<seealso cref="RaltaRix.Adapters.Targets.ITarget.VirtualClassName"/>
		public override string VirtualClassName
		{
			[System.Diagnostics.DebuggerStepThrough]
			get { return "HTMLTableCellElement"; }
		}

		/// <summary>
		/// Provides the underlying native table cell object.
		/// </summary>
		///<seealso cref="RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableCellElement"/>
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
		public RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableCellElement NativeTableCell
		{
			[System.Diagnostics.DebuggerStepThrough]
			get
			{
				// Every cell property goes through this getter, so after disposal any of them
				// throws ObjectDisposedException instead of reaching the native object.
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);

				return mIHTMLTableCell;
			}
		}

		///<summary>
		///Gets or sets a value indicating whether the table cell wraps its contents or not.
		///</summary>
		public bool WrapText
		{
			// Reads and writes go straight to the native object on every access; nothing is cached
			// on this side, so each property use is a native call.
			get { return NativeTableCell.GetWrap(ref mObjectId); }
			set { NativeTableCell.SetWrap(ref mObjectId, value); }
		}

		///<summary>
		///Gets or sets a value indicating the number of columns this table cell spans.
		///</summary>
		public int ColumnSpan
		{
			get { return NativeTableCell.GetColSpan(ref mObjectId); }
			set { NativeTableCell.SetColSpan(ref mObjectId, value); }
		}

		///<summary>
		///Gets or sets a value indicating the number of rows this table cell spans.
		///</summary>
		public int RowSpan
		{
			get { return NativeTableCell.GetRowSpan(ref mObjectId); }
			set { NativeTableCell.SetRowSpan(ref mObjectId, value); }
		}

		/// <summary>
		/// Gets or sets the background image to the cell.
		/// </summary>
		public Uri BackgroundImage
		{
			get
			{
				System.Uri uri = null;
				// A null native value gives a null Uri. Otherwise the value is resolved against
				// Document.Url, so a relative path such as img/bg.png lands beside the page's own
				// file and an absolute value is kept as it is. Document.Url must be an absolute
				// URI, or the Uri constructor throws UriFormatException.
				string val = NativeTableCell.GetBackgroundImage(ref mObjectId);
				if (val != null)
					uri = new Uri(new Uri(Document.Url), val);
				return uri;
			}
			// Setting null passes null to the native side; any other Uri is sent as its ToString
			// text and is not made relative again.
			set { NativeTableCell.SetBackgroundImage(ref mObjectId, value == null ? null : value.ToString()); }
		}

		///<summary>
		///Gets or sets the table cell's background color.
		///</summary>
		public Color BackgroundColor
		{
			// Color.FromName maps a recognised color name to its known Color; any other text, such
			// as a hex value, gives a Color that carries that text as its name but is not a known
			// color.
			get { return Color.FromName(NativeTableCell.GetBackgroundColor(ref mObjectId)); }
			// Writes go through HtmlUtilities.FixColorName rather than the Color's own Name, so
			// the native side receives that helper's text for the color.
			set { NativeTableCell.SetBackgroundColor(ref mObjectId, HtmlUtilities.FixColorName(value)); }
		}

		///<summary>
		///Gets or sets the table cell's border color.
		///</summary>
		public Color BorderColor
		{
			get { return Color.FromName(NativeTableCell.GetBorderColor(ref mObjectId)); }
			set { NativeTableCell.SetBorderColor(ref mObjectId, HtmlUtilities.FixColorName(value)); }
		}

		///<summary>
		///Gets or sets the horizontal alignment of the table cell's content.
		///</summary>
		public HorizontalAlignment HorizontalAlignment
		{
			get
			{
				string val = NativeTableCell.GetHorizontalAlign(ref mObjectId);
				// The native align text is parsed into the enum with Left as the default handed to
				// ParseEnum; the setter writes back the enum member name produced by ToString.
				return (HorizontalAlignment)HtmlUtilities.ParseEnum(typeof(HorizontalAlignment), HorizontalAlignment.Left, val, this);
			}
			set { NativeTableCell.SetHorizontalAlign(ref mObjectId, value.ToString()); }
		}

		///<summary>
		///Gets or sets the vertical alignment of the table cell's content.
		///</summary>
		public VerticalAlignment VerticalAlignment
		{
			get 
			{
				string val = NativeTableCell.GetVerticalAlign(ref mObjectId);
				// Top is the default handed to ParseEnum for the vertical align text.
				return (VerticalAlignment)HtmlUtilities.ParseEnum(typeof(VerticalAlignment), VerticalAlignment.Top, val, this);			
			}
			set { NativeTableCell.SetVerticalAlign(ref mObjectId, value.ToString()); }
		}

		///<summary>
		///Gets the table cell's index position within a Cells properties.
		///</summary>
		public int CellIndex
		{
			get { return NativeTableCell.GetCellIndex(ref mObjectId); }
		}

		///<summary>
		///Gets the table cell's width (as an integer only).
		///</summary>
		///<remarks>Use SetWidth to set the width and unit values.</remarks>
		///<seealso cref="VirtualHtmlTableCellElementTarget.SetWidth"/>
		public override int Width
		{
			// Width is read-only on the cell, and SetWidth is the only way to write it, always
			// together with a unit.
			get { return NativeTableCell.GetHtmlWidth(ref mObjectId); } 
		}

		///<summary>
		///Gets the unit value for the table cell's width.
		///</summary>
		public SizeUnit WidthUnit
		{
			get
			{
				string size = NativeTableCell.GetWidthUnit(ref mObjectId);
				// Pixel is the default ParseEnum receives when the native unit text is turned into
				// SizeUnit; HeightUnit below follows the same pattern.
				return (SizeUnit)HtmlUtilities.ParseEnum(typeof(SizeUnit), SizeUnit.Pixel, size, this);		
			}
		}

		///<summary>
		///Gets or sets the table cell's height (as an integer only).
		///</summary>
		///<remarks>Use SetHeight to set the height and unit values.</remarks>
		///<seealso cref="VirtualHtmlTableCellElementTarget.SetHeight"/>
		public override int Height
		{
			get { return NativeTableCell.GetHtmlHeight(ref mObjectId); }
			// The setter sends only the number's text with no unit attached, so 40 goes out as 40;
			// SetHeight is the path that adds a unit.
			set { NativeTableCell.SetHtmlHeight(ref mObjectId, value.ToString()); }
		}

		///<summary>
		///Gets the unit value for the table cell's height.
		///</summary>
		public SizeUnit HeightUnit
		{
			get 
			{
				string size = NativeTableCell.GetHeightUnit(ref mObjectId);
				return (SizeUnit)HtmlUtilities.ParseEnum(typeof(SizeUnit), SizeUnit.Pixel, size, this);
			}
		}

		///<summary>
		/// Gets the parent table element target object.
		///</summary>
		///<seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableElementTarget"/>
		[Browsable(false)]
		public IHtmlTargets.IHtmlTableElementTarget TableElement
		{
			get
			{
				// The result is null when the cell has no row ancestor; otherwise the lookup is
				// handed to the row's own TableElement walk.
				IHtmlTargets.IHtmlTableElementTarget parent = null;
				IHtmlTargets.IHtmlTableRowElementTarget row = TableRowElement;
				if (row != null)
					parent = row.TableElement;
				return parent;
			}
		}

		///<summary>
		/// Gets the parent table row element target object.
		///</summary>
		///<seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableRowElementTarget"/>
		public IHtmlTargets.IHtmlTableRowElementTarget TableRowElement
		{
			get
			{
				// Walks up Parent until an ancestor implements the row interface. The walk stops
				// and returns null when a parent is missing or is not a VirtualHtmlElementTarget.
				// For a cell whose direct parent is a row, the row is returned without looping.
				VirtualHtmlElementTarget parent = Parent as VirtualHtmlElementTarget;
				while (parent != null)
				{
					if (parent is IHtmlTargets.IHtmlTableRowElementTarget)
						break;

					parent = parent.Parent as VirtualHtmlElementTarget;
				}
				return parent as IHtmlTargets.IHtmlTableRowElementTarget;
			}
		}

		/// <summary>
		/// Initializes the virtual control.
		/// </summary>
		/// <seealso cref="VirtualHtmlTableCellElementTarget.NativeTableCell"/>
		/// <seealso cref="Control.Initialize"/>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// The first entry that implements the cell interface wins and later matches are
			// ignored; a null array makes foreach throw NullReferenceException.
			foreach (object control in virtualControls)
			{
				if (control is RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableCellElement)
				{
					mIHTMLTableCell = (RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableCellElement)control;
					break;
				}
			}
			// The throw only happens while the field is still null, so a second Initialize call
			// with no cell entry keeps the earlier cell and does not throw.
			if (mIHTMLTableCell == null)
				throw new BaseApplicationException("IVirtualHtmlTableCellElement not found in virtualControls list");

			// The field is set before base.Initialize runs, so anything reached from the base can
			// already use NativeTableCell.
			base.Initialize(uri, virtualControls, container);
		}

		///<see cref="Control.Dispose()"/>
		///<seealso cref="System.IDisposable.Dispose()"/>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Reads the field directly rather than through NativeTableCell, so the IsDisposed
				// check is not involved; Release runs whether disposing is true or false.
				if (mIHTMLTableCell != null)
					mIHTMLTableCell.Release(ref mObjectId);
			}
			catch (System.Exception e)
			{
				// A failing Release is published and swallowed, so base.Dispose below still runs.
				HtmlUtilities.PublishInnerMostExceptionMessage(e, Uri);
			}

			base.Dispose(disposing);
		}

		///<summary>
		///Sets the width in value and unit format.
		///</summary>
		public void SetWidth(int width, SizeUnit unit)
		{
			// SizeUnitToString joins the unit and the number into the single string the native
			// setter takes, so both are written in one call.
			NativeTableCell.SetHtmlWidth(ref mObjectId, HtmlUtilities.SizeUnitToString(unit, width));
		}

		///<summary>
		///Sets the height in value and unit format.
		///</summary>
		public void SetHeight(int height, SizeUnit unit)
		{
			// Same single-call pattern as SetWidth, for the cell's height.
			NativeTableCell.SetHtmlHeight(ref mObjectId, HtmlUtilities.SizeUnitToString(unit, height));
		}
	}
}
