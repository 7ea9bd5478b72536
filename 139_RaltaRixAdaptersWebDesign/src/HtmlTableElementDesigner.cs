/*
 * Designer for HTML table elements: it checks at initialization that the component is an
 * HtmlTableElement, maps it to the Table control type, and adds table-specific designer verbs and
 * match rules. The Design Table verb opens a modal TableDesignerForm while the interrogator is
 * hidden and browser navigation is off, and sets a flag for as long as that dialog is open.
 * Match-rule creation reads that flag, so while the dialog is open it yields only a table schema
 * rule; otherwise it tries the element id, then the schema row, then the table attributes in
 * order. Debug matching and control replacement are sent to the table designer whenever the
 * debugger's selected control is a Table with a defined schema.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.ComponentModel.Design;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Adapters.Web.MatchRules;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Adapters.Web.Design.TableDesign;

namespace RaltaRix.Adapters.Web.Design
{
	/// <summary>
	/// Summary description for HtmlTableElementDesigner.
	/// </summary>
	public class HtmlTableElementDesigner : HtmlElementDesigner
	{
		public const String DESIGN_TABLE_VERB = "&Design Table";
		/// <summary>
		/// True only while the DesignTable dialog is open; CreateControlMatchRules checks it to
		/// switch to schema-only rule creation.
		/// </summary>
		private bool mDesigningTableSchema = false;
		private HtmlTableElement mHtmlTableElement;
		public HtmlTableElement HtmlTableElement
		{ get { return mHtmlTableElement; } }

		public override void Initialize(System.ComponentModel.IComponent component)
		{
			// A wrong component type throws before base.Initialize runs, so the base designer
			// never receives it.
			mHtmlTableElement = component as HtmlTableElement;
			if (mHtmlTableElement == null)
				throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlTableElement.");

			base.Initialize(component);
		}

		public override Type GetControlType()
		{
			return typeof(Table);
		}

		protected override void AddVerbs(System.Collections.Generic.IList<DesignerVerb> verbs)
		{
			base.AddVerbs(verbs);

			// The condition is checked when the verbs are built, so Debug Matching appears only if
			// the debugger's selected control is at that moment a Table whose schema is defined.
			if (SelectedTableHasSchema)
				verbs.Add(
					new DesignerVerb(
						"Debug Matching",
						new EventHandler(PerformDebugMatching)
					)
				);

			verbs.Add(new DesignerVerb(DESIGN_TABLE_VERB, new EventHandler(DesignTable)));
		}

		public void DesignTable(object sender, EventArgs args)
		{ DesignTable(); }

		public void DesignTable()
		{
			// The as cast yields null when the element's control is not a Table, and that null is
			// passed on to the form unchanged.
			DesignTable(mHtmlTableElement.Control as Table);
		}

		public void DesignTable(Table tableControl)
		{

			using(
				TableDesign.TableDesignerForm tableDesigner =
				new TableDesignerForm(mHtmlTableElement, tableControl)
			)
			{

				// Hiding the interrogator and setting the flag happen before the try, and the
				// finally undoes them along with navigation, so an exception from the dialog still
				// restores the interrogator and clears the flag.
				this.InterrogationUIService.HideInterrogator();
				this.mDesigningTableSchema = true;
				try
				{
					if (Element.Browser != null)
						Element.Browser.AllowNavigation = false;

					Table table = this.HtmlTableElement.Control as Table;
					TableSchema schema = table == null ? null : table.Schema;

					InterrogationUIService.ShowDialog(tableDesigner);
				}
				finally
				{
					// Navigation is turned back on only if the browser still exists and was not
					// disposed while the dialog was open.
					if (
						Element.Browser != null
					     	&& !Element.Browser.IsDisposed
					)
					    Element.Browser.AllowNavigation = true;

					this.mDesigningTableSchema = false;
					this.InterrogationUIService.ShowInterrogator();
				}
			}
		}

		public void PerformDebugMatching(object sender, EventArgs args)
		{
			PerformDebugMatching();
		}

		protected override void PerformDebugMatching()
		{
			// Base debug matching runs first; the table designer then opens on the debugger's
			// selected table, not on this element's own control.
			base.PerformDebugMatching();
			if (SelectedTableHasSchema)
				DesignTable(SelectedTableControl);
		}

		public override bool ReplaceControl(IControl control)
		{
            // A selected table with a defined schema is never replaced here: debug matching runs
            // instead, and true reports the request as handled.
            if (SelectedTableHasSchema)
            {
                PerformDebugMatching();
                return true;
            }
			
			return base.ReplaceControl(control);
		}

		protected Table SelectedTableControl
		{
            get { 
                return MatchRuleDebuggerService.SelectedControl as Table; 
            }
		}

		protected bool SelectedTableHasSchema
		{ get { return SelectedTableControl != null && SelectedTableControl.Schema.IsDefined; } }


		public override bool CreateControlMatchRules(IMatchControl control, ITargetProvider provider, MatchRuleOption matchRuleOption)
		{

			// While the Design Table dialog is open, only the schema rule is created and the
			// result is always reported as success.
			if (mDesigningTableSchema)
			{
				CreateTableSchemaMatchRule(control);
				return true;
			}

			// The || chain stops at the first creator that returns true. For example, if the
			// element id and schema row creators fail, Width is 0 and Height is 300, the width
			// creator returns false without trying and the height rule is the next one attempted.
			return
				CreateElementIdMatchRule(control, provider) ||
				CreateTableSchemaRowMatchRule(control, provider) ||
				CreateTableWidthMatchRule(control, provider) ||
				CreateTableHeightMatchRule(control, provider) ||
				CreateTableBorderMatchRule(control, provider) ||
				CreateTableCellPaddingMatchRule(control, provider) ||
				CreateTableCellSpacingMatchRule(control, provider)
				;
		}

		/// <summary>
		/// Creates a TableSchemaMatchRule match rule for the element.
		/// </summary>
		public void CreateTableSchemaMatchRule(RaltaRix.Adapters.IMatchControl control)
		{ CreateMatchRule(typeof(TableSchemaMatchRule), control); }

		/// <summary>
		/// Creates a TableWidthMatchRule match rule for the element.
		/// </summary>
		protected virtual bool CreateTableWidthMatchRule(IMatchControl control, ITargetProvider provider)
		{
			bool got = false;
			// A zero width counts as unset, so no width rule is tried; the same zero check guards
			// height, border, cell padding and cell spacing below.
			if (this.HtmlTableElement.Width != 0)
			{					
				got = CreateAndValidateMatchRule(typeof(TableWidthMatchRule), control, provider);
			}
			return got;
		}

		/// <summary>
		/// Creates a TableHeightMatchRule match rule for the element.
		/// </summary>
		protected virtual bool CreateTableHeightMatchRule(IMatchControl control, ITargetProvider provider)
		{
			bool got = false;
			if (this.HtmlTableElement.Height != 0)
			{					
				got =  CreateAndValidateMatchRule(typeof(TableHeightMatchRule), control, provider);
			}
			return got;
		}

		/// <summary>
		/// Creates a TableBorderMatchRule match rule for the element.
		/// </summary>
		protected virtual bool CreateTableBorderMatchRule(IMatchControl control, ITargetProvider provider)
		{
			bool got = false;
			if (this.HtmlTableElement.Border != 0)
			{					
				got = CreateAndValidateMatchRule(typeof(TableBorderMatchRule), control, provider);
			}
			return got;
		}

		/// <summary>
		/// Creates a TableCellPaddingMatchRule match rule for the element.
		/// </summary>
		protected virtual bool CreateTableCellPaddingMatchRule(IMatchControl control, ITargetProvider provider)
		{
			bool got = false;
			if (this.HtmlTableElement.CellPadding != 0)
			{					
				got = CreateAndValidateMatchRule(typeof(TableCellPaddingMatchRule), control, provider);
			}
			return got;
		}

		/// <summary>
		/// Creates a TableCellSpacingMatchRule match rule for the element.
		/// </summary>
		protected virtual bool CreateTableCellSpacingMatchRule(IMatchControl control, ITargetProvider provider)
		{
			bool got = false;
			if (this.HtmlTableElement.CellSpacing != 0)
			{					
				got = CreateAndValidateMatchRule(typeof(TableCellSpacingMatchRule), control, provider);
			}
			return got;
		}

	}
}
