/*
 * Ties a matched table section to a live HTML table: the row range it spans, the schema section it
 * was matched against, its parent target, and child targets that may be HTML elements or nested
 * table section targets. Initialize must run before the table and row accessors are used.
 * GetTableSectionForRow descends through nested sections to the innermost one that covers a row.
 * GetTargets resolves a control against the child targets, searching element subtrees for web
 * controls and passing nested sections through for TableSection controls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Drawing.Imaging;
using System.Text;
using RaltaRix;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Design;
using RaltaRix.Virtual.Web;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Represents a Target associated with a <c>TableSection</c>.
	/// </summary>
	[Designer("RaltaRix.Adapters.Web.Design.TableSectionDesigner,RaltaRix.Adapters.Web.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
	[TargetDescription(0, "First Row", "FirstRowIndex")]
	[TargetDescription(1, "Last Row", "LastRowIndex")]
	public sealed class TableSectionTarget : Target, ITargetProvider
	{
		/// <summary>
		/// Set only by Initialize; FirstRowElement and LastRowElement index into its Rows.
		/// </summary>
		private HtmlTableElement mHtmlTable;
		/// <summary>
		/// mTargets, mRows and the two cell lists start null and are created on first read by their
		/// properties, which then keep returning the same list.
		/// </summary>
		private List<ITarget> mTargets;
		private List<HtmlTableRowElement> mRows;
		private ITarget mParent;
		private int mFirstRowIndex;
		/// <summary>
		/// Initialize sets only the first row; the last row comes through the LastRowIndex setter,
		/// and both act as inclusive bounds in GetTableSectionForRow.
		/// </summary>
		private int mLastRowIndex;
		private List<HtmlTableCellElement> mMatchCellTargets;
		private List<HtmlTableCellElement> mDataCellTargets;
        private TableSchemaSection mSchema;

		/// <summary>
		/// The control associated with this Target.
		/// </summary>
		[Browsable(false)]
		public override IControl Control
		{
			[DebuggerStepThrough]
			get
			{
				// Fall back onto the Schema control if this Target has no associated Control.
				if (base.Control == null)
					return this.mSchema.Control;
				return base.Control;
			}
		}

		/// <summary>
		/// Indicates which row in the table that this table section starts on.
		/// </summary>
		[Description("Indicates which row in the table that this table section starts on.")]
		public int FirstRowIndex
		{
			[DebuggerStepThrough]
			get
			{
				return mFirstRowIndex;
			}
			[DebuggerStepThrough]
			set
			{
				mFirstRowIndex = value;
			}
		}

		/// <summary>
		/// Indicates which row in the table that this Table section ends on.
		/// </summary>
		[Description("Indicates which row in the table that this Table section ends on.")]
		public int LastRowIndex
		{
			[DebuggerStepThrough]
			get
			{
				return mLastRowIndex;
			}
			[DebuggerStepThrough]
			set
			{
				mLastRowIndex = value;
			}
		}

		/// <summary>
		/// The parent table.
		/// </summary>
		[Browsable(false)]
		public HtmlTableElement HtmlTable
		{
			[DebuggerStepThrough]
			get
			{
				return mHtmlTable;
			}
		}

		/// <summary>
		/// Gets the HtmlTableRowElement at the FirstRowIndex.
		/// </summary>
		[Browsable(false)]
		public HtmlTableRowElement FirstRowElement
		{
			[DebuggerStepThrough]
			get
			{
				// The index must lie within the table's rows, and a row that is not an
				// HtmlTableRowElement yields null through the as cast.
				return this.mHtmlTable.Rows[mFirstRowIndex] as HtmlTableRowElement;
			}
		}

		/// <summary>
		/// Gets the HtmlTableRowElement at the LastRowIndex
		/// </summary>
		[Browsable(false)]
		public HtmlTableRowElement LastRowElement
		{
			[DebuggerStepThrough]
			get
			{
				return this.mHtmlTable.Rows[mLastRowIndex] as HtmlTableRowElement;
			}
		}

		/// <summary>
		/// A list of all the targets matching the controls of this table section's schema.
		/// </summary>
		[Browsable(false)]
		public List<ITarget> Targets
		{
			[DebuggerStepThrough]
			get
			{
				if (mTargets == null)
				{
					mTargets = new List<ITarget>();
				}
				return mTargets;
			}
		}

		/// <summary>
		/// Gets the list of rows spanning this table section.
		/// </summary>
		[Browsable(false)]
		public IList<HtmlTableRowElement> Rows
		{
			[DebuggerStepThrough]
			get
			{
				if (mRows == null)
				{
					mRows = new List<HtmlTableRowElement>();
				}
				return mRows;
			}
		}

		/// <summary>
		/// The HTML element that contains the HtmlTable, typically a document or panel element.
		/// </summary>
		[Browsable(false)]
		public ITarget Parent
		{
			[DebuggerStepThrough]
			get
			{
				// Parent and ParentTarget return the same field, which only Initialize sets.
				return mParent;
			}
		}

		/// <summary>
		/// The HTML element that contains the HtmlTable, typically a document or panel element.
		/// </summary>
		public override ITarget ParentTarget
		{
			[DebuggerStepThrough]
			get
			{
				return mParent;
			}
		}

		/// <summary>
		/// Gets the schema used to create this table section target.
		/// </summary>
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Browsable(false)]
        public TableSchemaSection Schema
		{
			[DebuggerStepThrough]
			get
			{
				return mSchema;
			}
			[DebuggerStepThrough]
			set
			{
				mSchema = value;
			}
		}

		/// <summary>
		/// A list of HtmlTableCellElement targets matching schema data cells.
		/// </summary>
		[Browsable(false)]
		public IList<HtmlTableCellElement> DataCellTargets
		{
			[DebuggerStepThrough]
			get
			{
				if (mDataCellTargets == null)
				{
					mDataCellTargets = new List<HtmlTableCellElement>();
				}
				return mDataCellTargets;
			}
		}

		/// <summary>
		/// A list of HtmlTableCellElement targets matching schema match cells.
		/// </summary>
		[Browsable(false)]
		public IList<HtmlTableCellElement> MatchCellTargets
		{
			[DebuggerStepThrough]
			get
			{
				if (mMatchCellTargets == null)
				{
					mMatchCellTargets = new List<HtmlTableCellElement>();
				}
				return mMatchCellTargets;
			}
		}


		/// <summary>
		/// Returns the OuterHtml of all child controls.
		/// </summary>
		public string OuterHtml
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				foreach (ITarget child in this.Targets)
				{
					// Children are visited in Targets order; nested sections contribute their own
					// children's markup recursively, and targets of any other kind add nothing.
					if (child is HtmlElement)
					{
						sb.Append(((HtmlElement)child).OuterHtml);
					}
					else if (child is TableSectionTarget)
					{
						sb.Append(((TableSectionTarget)child).OuterHtml);
					}
				}
				return sb.ToString();
			}
		}

        /// <summary>
        /// Initializes this target with its table, first row, parent target and schema.
        /// </summary>
		public void Initialize(HtmlTableElement htmlTable, int firstRow, ITarget parentTarget, TableSchemaSection schema)
		{
			// Only the table is checked, so a null schema is stored as given; OnInitialized is
			// called after all four fields are set, so it sees the new values.
			if (htmlTable == null)
				throw new ArgumentNullException("htmlTable");
			mHtmlTable = htmlTable;
			mFirstRowIndex = firstRow;
			mParent = parentTarget;
			mSchema = schema;
			OnInitialized(EventArgs.Empty);
		}

		/// <summary>
		/// Returns the first TableSectionTarget for the given row.  This may be a target
		/// for a parent or nested table section.
		/// </summary>
		/// <param name="row">The row index.</param>
		/// <returns>The TableSectionTarget mapped to the row index.</returns>
		public TableSectionTarget GetTableSectionForRow(int row)
		{
			// The range is inclusive: with rows 2 to 5, rows 2 and 5 are inside and row 6 returns
			// null.
			if (this.mFirstRowIndex > row || this.mLastRowIndex < row)
				return null;

			// Nested sections are searched depth-first and the first one covering the row wins, so
			// the innermost covering section is returned instead of this one.
			foreach (ITarget target in this.Targets)
			{
				TableSectionTarget tableSectionTarget = target as TableSectionTarget;
				if (tableSectionTarget != null)
				{
					TableSectionTarget s = tableSectionTarget.GetTableSectionForRow(row);
					if (s != null)
						return s;
				}
			}

			// Fall back onto returning this target.
			return this;
		}

		/// <summary>
		/// Overriden <c>ToString</c> method.
		/// </summary>
		/// <returns>
		/// The object name.
		/// </returns>
		[DebuggerStepThrough]
		public override string ToString()
		{
			return "[FirstRowIndex: " + this.mFirstRowIndex.ToString() + " LastRowIndex: " + this.mLastRowIndex.ToString() + "]";
		}

		private static void GetChildTargets(ref List<ITarget> targets, HtmlElement target, WebControl webControl)
		{

			// The starting element is tested on its own before the elements returned by
			// GetElementsByTagName, and any overlap between the two is dropped in
			// AddMatchingChildTarget.
			if (webControl.TagName == target.TagName)
			{
				AddMatchingChildTarget(ref targets, target, webControl);
			}
			foreach (HtmlElement child in target.GetElementsByTagName(webControl.TagName))
			{
				AddMatchingChildTarget(ref targets, child, webControl);
			}
		}

		private static void AddMatchingChildTarget(ref List<ITarget> targets, HtmlElement target, WebControl webControl)
		{
			bool targetAccepted;
			// With UseElementId on and a non-empty ElementId, only an element whose Id equals it
			// exactly, case included, is kept; otherwise every element with the tag is kept.
			if (webControl.UseElementId && !string.IsNullOrEmpty(webControl.ElementId))
			{
				targetAccepted = string.Equals(webControl.ElementId, target.Id);
			}
			else
			{
				targetAccepted = true;
			}
			// Contains keeps each element only once, even when it is reached from two child
			// targets or twice from the same one.
			if (targetAccepted && !targets.Contains(target))
			{
				targets.Add(target);
			}
		}

		/// <summary>
		/// <c>ITargetProvider</c> implementation method.
		/// </summary>
		public ICollection GetTargets(IControl control)
		{
			List<ITarget> targets = new List<ITarget>();
			WebControl webControl = control as WebControl;
			foreach (ITarget target in this.Targets)
			{
				// Web controls are looked up inside element targets, and a TableSection control
				// matches nested section targets directly; any other pairing adds nothing, so the
				// result can be empty.
				if (webControl != null && target is HtmlElement)
				{
					GetChildTargets(ref targets, target as HtmlElement, webControl);
				}
				else if (control is TableSection && target is TableSectionTarget)
				{
					targets.Add(target);
				}
			}

			return targets;
		}

		/// <summary>
		/// Extended GetTargetsMethod
		/// </summary>
		public ICollection GetTargets(IControl control, out GetTargetsWarning warning)
		{
			WebControl webControl = control as WebControl;
			// The warning depends only on UseElementId being set, not on how many targets are
			// found, and the targets themselves come from the plain overload.
			if (webControl != null && webControl.UseElementId)
			{
				warning = HtmlElement.CreateDisableUseElementIdWarning(webControl);
			}
			else
			{
				warning = null;
			}
			return this.GetTargets(control);
		}



	}
}
