/*
 * Wraps a native table row object and forwards alignment, color, index and height properties to
 * it. It also exposes the row's cells as a VirtualHtmlCollection. Initialize picks the row
 * interface from the supplied controls, and members reach it through NativeTableRow, which throws
 * after disposal. TableElement walks up the Parent chain to the nearest table target. DataCells
 * and MatchCells are lists held by the row and filled by callers, not by this class. Cell
 * retrieval is marshalled to the owning thread through SynchronizeInvoke, and Dispose releases the
 * native row before the base disposal.
 */
using System.Collections.Generic;
using RaltaRix.Virtual.Web;
using Torrovio.Exceptions;
using Torrovio.Remoting;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Diagnostics;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
	///<summary>
	///A wrapper class around a COM-visible native html table row element.
	///</summary>
	///<seealso cref="RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlElementTarget"/>
	///<seealso cref="RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableRowElementTarget"/>
	///<remarks>This object provides certain properties that apply only to table row object elements. The natively implemented object of this element posses this capability. </remarks>
	[Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlTableRowElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[System.Drawing.ToolboxBitmap(typeof(TableRow))]
	[ToolboxItem(false)]
	public class VirtualHtmlTableRowElementTarget : VirtualHtmlElementTarget, IHtmlTargets.IHtmlTableRowElementTarget
	{
		/// <summary>
		/// Set in Initialize; Dispose reads it directly to release the native row.
		/// </summary>
		private RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableRowElement mIHTMLTableRow;
		/// <summary>
		/// Created on first access to DataCells; nothing in this class adds to it, and mMatchCells
		/// works the same way.
		/// </summary>
		private IList<IHtmlTargets.IHtmlTableCellElementTarget> mDataCells;
		private IList<IHtmlTargets.IHtmlTableCellElementTarget> mMatchCells;
		private delegate VirtualHtmlCollection VirtualHtmlTableRowElementTargetGetCells_Delegate();
		/// <summary>
		/// Built on the first cross-thread GetCells call and reused afterwards.
		/// </summary>
		private VirtualHtmlTableRowElementTargetGetCells_Delegate mGetCellsDelegate;

		///<seealso cref="RaltaRix.Adapters.Targets.ITarget.VirtualClassName"/>
		public override string VirtualClassName
		{
			[DebuggerStepThrough]
			get { return "HTMLTableRowElement"; }
		}

		/// <summary>
		/// Provides the underlying native table Row object.
		/// </summary>
		/// <seealso cref="RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableRowElement"/>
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
		public RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableRowElement NativeTableRow
		{
			[DebuggerStepThrough]
			get
			{
				// Every row member goes through here, so after disposal they all throw
				// ObjectDisposedException.
				if (IsDisposed)
					throw new ObjectDisposedException(GetType().Name);

				return mIHTMLTableRow;
			}
		}

		/// <summary>
		/// Gets the collection of cells in the table row.
		/// </summary>
		[Browsable(false)]
		public VirtualHtmlCollection Cells
		{
			// Each read builds a new wrapper when the native side returns cells, so repeated reads
			// give different instances.
			get { return GetCells(); }
		}

		/// <summary>
		/// Gets or sets the horizontal alignment of table row cells.
		/// </summary>
		public HorizontalAlignment HorizontalAlignment
		{
			get
			{
				string val = NativeTableRow.GetHorizontalAlign(ref mObjectId);
				// Left is the default handed to ParseEnum for the native align text; the setter
				// sends the enum member name.
				return (HorizontalAlignment)HtmlUtilities.ParseEnum(typeof(HorizontalAlignment), HorizontalAlignment.Left, val, this);
			}
			set { NativeTableRow.SetHorizontalAlign(ref mObjectId, value.ToString()); }
		}

		///<summary>
		///Gets or sets the vertical alignment of table row content.
		///</summary>
		public VerticalAlignment VerticalAlignment
		{
			get 
			{
				string val = NativeTableRow.GetVerticalAlign(ref mObjectId);
				// Top is the default handed to ParseEnum for the vertical align text.
				return (VerticalAlignment)HtmlUtilities.ParseEnum(typeof(VerticalAlignment), VerticalAlignment.Top, val, this);
			}
			set { NativeTableRow.SetVerticalAlign(ref mObjectId, value.ToString()); }
		}

		///<summary>
		///Gets or sets the background color of all the cells in the row.
		///</summary>
		public Color BackgroundColor
		{
			// Unrecognised color text, such as a hex value, yields a Color that is not a known
			// color.
			get { return Color.FromName(NativeTableRow.GetBackgroundColor(ref mObjectId)); }
			set { NativeTableRow.SetBackgroundColor(ref mObjectId, HtmlUtilities.FixColorName(value)); }
		}

		///<summary>
		///Gets or sets the border color an inner border of all the cells in the row.
		///</summary>
		public Color BorderColor
		{
			get { return Color.FromName(NativeTableRow.GetBorderColor(ref mObjectId)); }
			set { NativeTableRow.SetBorderColor(ref mObjectId, HtmlUtilities.FixColorName(value)); }
		}

		///<summary>
		///Gets the row's position within the table.
		///</summary>
		public int RowIndex
		{
			get { return NativeTableRow.GetRowIndex(ref mObjectId); }
		}

		///<summary>
		///Gets the row's tbody, thead, or tfoot position within that element.
		///</summary>
		public int SectionIndex
		{
			get { return NativeTableRow.GetSectionIndex(ref mObjectId); }
		}

		///<summary>
		///Gets or sets the height of the table row.
		///</summary>
		///<seealso cref="VirtualHtmlTableRowElementTarget.HeightUnit"/>
		///<remarks>Use SetHeight to set the height and unit values.</remarks>
		public override int Height
		{
			get { return NativeTableRow.GetHtmlHeight(ref mObjectId); }
			// The setter sends only the number's text with no unit; SetHeight writes number and
			// unit together.
			set { NativeTableRow.SetHtmlHeight(ref mObjectId, value.ToString()); }
		}

		///<summary>
		///Gets the size unit measurement for height.
		///</summary>
		///<seealso cref="VirtualHtmlTableRowElementTarget.Height"/>
		public SizeUnit HeightUnit
		{
			get 
			{
				string size = NativeTableRow.GetHeightUnit(ref mObjectId);
				// Pixel is the default ParseEnum receives when the native unit text is turned into
				// SizeUnit.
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
				// Walks up Parent and stops at the first table ancestor, so a row in a table
				// nested inside another table's cell returns the inner table. The walk returns
				// null when a parent is missing or is not a VirtualHtmlElementTarget.
				VirtualHtmlElementTarget parent = Parent as VirtualHtmlElementTarget;
				while (parent != null)
				{
					if (parent is IHtmlTargets.IHtmlTableElementTarget)
						break;

					parent = parent.Parent as VirtualHtmlElementTarget;
				}
				return parent as IHtmlTargets.IHtmlTableElementTarget;
			}
		}

		///<summary>
		/// Gets the cells in the table row that would be treated as data (values) in cogitative match matching.
		///</summary>
		[Browsable(false)]
		public IList<IHtmlTargets.IHtmlTableCellElementTarget> DataCells
		{
			[DebuggerStepThrough]
			get
			{
				// The list is created empty on first access and the same instance is returned
				// after that, so items callers add stay on the row; Dispose does not clear it.
				if (mDataCells == null)
					mDataCells = new List<IHtmlTargets.IHtmlTableCellElementTarget>();

				return mDataCells;
			}
		}

		///<summary>
		/// Gets the cells in the table row that would be treated as property labels in cogitative match matching.
		///</summary>
		[Browsable(false)]
		public IList<IHtmlTargets.IHtmlTableCellElementTarget> MatchCells
		{
			[DebuggerStepThrough]
			get
			{
				// Uses the same lazy creation as DataCells. The two lists are independent, and
				// nothing here stops one cell from being added to both.
				if (mMatchCells == null)
					mMatchCells = new List<IHtmlTargets.IHtmlTableCellElementTarget>();

				return mMatchCells;
			}
		}

		///<seealso cref="RaltaRix.Adapters.Targets.Target.ParentTarget"/>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public override ITarget ParentTarget
		{
			// Returns the base value unchanged; the override only hides the member from editor
			// browsing.
			[DebuggerStepThrough]
			get { return base.ParentTarget; }
		}

		/// <summary>
		/// Initializes the virtual control.
		/// </summary>
		/// <seealso cref="VirtualHtmlTableRowElementTarget.NativeTableRow"/>
		/// <seealso cref="Control.Initialize"/>
		public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
		{
			// The first entry implementing the row interface wins; a null array makes foreach
			// throw NullReferenceException.
			foreach (object control in virtualControls)
			{
				if (control is RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableRowElement)
				{
					mIHTMLTableRow = (RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlTableRowElement)control;
					break;
				}
			}
			// The throw only happens while the field is still null, so a repeated Initialize
			// without a row entry keeps the earlier row.
			if (mIHTMLTableRow == null)
				throw new BaseApplicationException("IVirtualHtmlTableRowElement not found in virtualControls list");

			// The field is set before base.Initialize runs, so members reached from the base can
			// already use NativeTableRow.
			base.Initialize(uri, virtualControls, container);
		}

		///<see cref="Control.Dispose()"/>
		///<seealso cref="System.IDisposable.Dispose()"/>
		protected override void Dispose(bool disposing)
		{
			try
			{
				// Reads the field directly, so the disposed check in NativeTableRow is not
				// involved; Release runs whether disposing is true or false.
				if (mIHTMLTableRow != null)
					mIHTMLTableRow.Release(ref mObjectId);
			}
			catch (Exception e)
			{
				// A failing Release is published and swallowed, so base.Dispose still runs.
				HtmlUtilities.PublishInnerMostExceptionMessage(e, Uri);
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Sets the height in the value and unit formats.
		/// </summary>
		public void SetHeight(int height, SizeUnit unit)
		{
			// Number and unit go out as one string from SizeUnitToString in a single native call.
			NativeTableRow.SetHtmlHeight(ref mObjectId, HtmlUtilities.SizeUnitToString(unit, height));
		}

		/// <summary>
		/// Cells method getter.
		/// </summary>
		/// <seealso cref="VirtualHtmlTableRowElementTarget.Cells"/>
		/// <seealso cref="RaltaRix.Adapters.Web.WebBase.Targets.VirtualHtmlCollection"/>
		protected virtual VirtualHtmlCollection GetCells()
		{
			// thread bound
			if (SynchronizeInvoke.InvokeRequired)
			{
				// Off the owning thread the method re-invokes itself through SynchronizeInvoke
				// with a cached delegate. On that thread InvokeRequired is false, so execution
				// reaches the native call.
				if (mGetCellsDelegate == null)
					mGetCellsDelegate = new VirtualHtmlTableRowElementTargetGetCells_Delegate(GetCells);

				return SynchronizeInvoke.Invoke(mGetCellsDelegate, null) as VirtualHtmlCollection;
			}

			try
			{
				// A null native collection becomes VirtualHtmlCollection.Empty; exceptions are
				// published and rethrown with their original stack.
				RaltaRix.Virtual.Web.Interfaces.IVirtualHtmlCollection cells = NativeTableRow.GetCells(ref mObjectId);

				return cells != null
					? new VirtualHtmlCollection(cells, Browser, false)
					: VirtualHtmlCollection.Empty;
			}
			catch (System.Exception e)
			{
				Diagnostic.PublishException(e);
				throw;
			}
		}
	}
}
