/*
 * Wraps an HTML table cell as a web control: every property and method first calls VerifyElement,
 * then reads or writes the cell target reached through TableCellElement. The enclosing table is
 * found in two ways. TableElement asks the cell target. GetParentHtmlTableElement walks the
 * control tree for a parent whose target is a table. Detach uses that walk to take the table's
 * ForwardObjectExplorerEvent setting. When a match rule carries a column number, the query hint
 * becomes a one-based positional XPath predicate.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

using RaltaRix.Adapters;
using RaltaRix.TypeManagement;
 
using RaltaRix.Adapters.Web.WebBase;
#endregion

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
	[ToolboxBitmap(typeof(TableCell), "TableCell.bmp")]
	[DesignerCategory("Code")]
    [ToolboxItem(false)]
	public class TableCell : WebControl
	{
		/// <summary>
		/// Names the target interface this control works with; the TableCellElement cast below
		/// relies on the attached Element implementing it.
		/// </summary>
		protected override Type GetAllowedTargetType()
		{
			return typeof(IHtmlTargets.IHtmlTableCellElementTarget);
		}

        [Browsable(false)]
        public override string Name
        {
            [DebuggerStepThrough]
            get { return base.Name;}
            set{base.Name = value;}
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected IHtmlTargets.IHtmlTableCellElementTarget TableCellElement
		{
            [DebuggerStepThrough]
            get
            { return Element as IHtmlTargets.IHtmlTableCellElementTarget; }
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Internal)]
		protected IHtmlTargets.IHtmlTableElementTarget TableElement
		{
			get
			{
				IHtmlTargets.IHtmlTableElementTarget table = null;
				if (TableCellElement != null)
				{
					table = TableCellElement.TableElement;
				}

				return table;
			}
		}

		#region properties

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public bool WrapText
		{
			get
			{
				VerifyElement();
				return TableCellElement.WrapText;
			}
			set
			{
				VerifyElement();
				TableCellElement.WrapText = value;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int ColumnSpan
		{
			get
			{
				VerifyElement();
				return TableCellElement.ColumnSpan;
			}
			set
			{
				VerifyElement();
				TableCellElement.ColumnSpan = value;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public int RowSpan
		{
			get
			{
				VerifyElement();
				return TableCellElement.RowSpan;
			}
			set
			{
				VerifyElement();
				TableCellElement.RowSpan = value;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.External)]
		public string BackgroundImage
		{
			get
			{
				VerifyElement();
				return TableCellElement.BackgroundImage.AbsoluteUri;
			}
			set
			{
				VerifyElement();
				TableCellElement.BackgroundImage = new Uri(value);
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public Color BackgroundColor
		{
			get
			{
                VerifyElement();
				return TableCellElement.BackgroundColor;
			}
			set
			{
                VerifyElement();
				TableCellElement.BackgroundColor = value;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public Color BorderColor
		{
			get
			{
                VerifyElement();
                return TableCellElement.BorderColor;
			}
			set
			{
                VerifyElement();
                TableCellElement.BorderColor = value;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		public HorizontalAlignment HorizontalAlignment
		{
			get
			{
				VerifyElement();
				return TableCellElement.HorizontalAlignment;
			}
			set
			{
				VerifyElement();
				TableCellElement.HorizontalAlignment = value;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public VerticalAlignment VerticalAlignment
		{
			get
			{
				VerifyElement();
				return TableCellElement.VerticalAlignment;
			}
			set
			{
				VerifyElement();
				TableCellElement.VerticalAlignment = value;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		[Description("Indicates the index of the cell within its row.")]
		public int Index
		{
			get
			{
                VerifyElement();
                // The cast selects the Index member declared on IHtmlElementTarget; it is the
                // cell's position within its row.
                return ((IHtmlTargets.IHtmlElementTarget)TableCellElement).Index;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public override int Width
		{
			get
			{
				VerifyElement();
				// The number alone has no meaning without WidthUnit; both are set together through
				// SetWidth.
				return ((RaltaRix.Adapters.Targets.IBasicControlTarget)TableCellElement).Width;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public SizeUnit WidthUnit
		{
			get
			{
				VerifyElement();
                return TableCellElement.WidthUnit;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public override int Height
		{
			get
			{
				VerifyElement();
				// As with Width, read this together with HeightUnit, and change it only through
				// SetHeight.
				return ((RaltaRix.Adapters.Targets.IBasicControlTarget)TableCellElement).Height;
			}
		}

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public SizeUnit HeightUnit
		{
			get
			{
				VerifyElement();
                return TableCellElement.HeightUnit;
			}
		}
		#endregion

		/// <summary>
		/// Virtual property names compared against VirtualPropertyMatchRule.PropertyName;
		/// TORROVIO_COL drives the positional predicate in GetAuxiliaryQueryInfoFromMatchRules.
		/// </summary>
		public const string TORROVIO_COL = "torrovio_col";
		public const string TORROVIO_ROW_COL = "torrovio_rowcol";
		public const string TORROVIO_ROW = "torrovio_row";

		#region methods
		/// <summary>
		/// Caches the nearest Table ancestor after the first successful lookup. When no ancestor is
		/// a Table, it stays null and the walk repeats on every access.
		/// </summary>
		Table mParentTable = null;
		private Table ParentTable
		{
			get
			{
				if (mParentTable == null)
				{
					for (IControl p = this.Parent; p != null; p = p.Parent)
					{
						// The assignment inside the condition leaves mParentTable null for each
						// non-Table ancestor, so the loop ends holding either the first Table or
						// null.
						if ((mParentTable = p as Table) != null)
							break;
					}
				}

				return mParentTable;
			}
		}

		/// <summary>
		/// Recursively returns the nearest ancestor whose Target is a table element. It returns
		/// null once the root is passed. It tests only ancestors, never the control passed in,
		/// which must not be null.
		/// </summary>
		public IControl GetParentHtmlTableElement(IControl control)
		{
			if (control.Parent == null)
			{
				return null;
			}

			if (control.Parent.Target is RaltaRix.Adapters.Web.WebBase.IHtmlTargets.IHtmlTableElementTarget)
			{
				return control.Parent;
			}
			else
			{
				return this.GetParentHtmlTableElement(control.Parent);
			}
		}

		public override void Detach()
		{
			// The table's ForwardObjectExplorerEvent setting is copied before base.Detach runs, so
			// the base detaching sees the table's value; without an enclosing table the cell keeps
			// its own.
			var mTable = GetParentHtmlTableElement(this);

			if (mTable != null)
			{
				ForwardObjectExplorerEvent = mTable.ForwardObjectExplorerEvent;
			}

			base.Detach();
		}

		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void SetWidth(int width, SizeUnit unit)
		{
			VerifyElement();
			TableCellElement.SetWidth(width, unit);
		}

		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void SetHeight(int height, SizeUnit unit)
		{
			VerifyElement();
			TableCellElement.SetHeight(height, unit);
		}

		#region Overrides of WebControl

		/// <summary>
		/// Appends a one-based XPath positional predicate for the column. For example, a
		/// TORROVIO_COL rule with text "2" adds "[3]". Only the first TORROVIO_COL rule is used. An
		/// empty text stops without appending, and non-numeric text makes int.Parse throw
		/// FormatException.
		/// </summary>
		protected override string GetAuxiliaryQueryInfoFromMatchRules(string initialSelector)
		{
			var result = base.GetAuxiliaryQueryInfoFromMatchRules(initialSelector);

			foreach (var rule in base.MatchRules.OfType<RaltaRix.Adapters.Web.WebBase.MatchRules.VirtualPropertyMatchRule>())
			{
				if (rule.PropertyName == TORROVIO_COL)
				{
					string value = ((RaltaRix.Adapters.MatchRules.TextMatchRule)rule).Text.Text;
					if (string.IsNullOrEmpty(value))
						break;

					result += string.Format("[{0}]",int.Parse(value)+1);
					break;
				}


			}
			return result;
		}

		#endregion
		#endregion

        }
}
