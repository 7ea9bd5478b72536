/*
 * Provides design-time support for table cells, whose behavior splits on whether the cell's row
 * has a row schema. For a cell in a row with a schema, match rule creation adds a schema-row rule
 * and a column-index rule without validation and always reports success. A Default-mode mouse
 * release over such a cell highlights it and records an error telling the user to use the HTML
 * Table Designer. Otherwise the cell is matched by id, row and column, width or height, in that
 * priority, keeping the first validated rule. The schema test reads the cell's row element on
 * every call.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel.Design;

using Torrovio.Exceptions;

using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Adapters.Web;
using RaltaRix.Adapters.Web.Design.Forms;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.Design
{
    ///	<summary>
    ///	Designer class for the HtmlTableCellElement class.
    ///	</summary>
    public class HtmlTableCellElementDesigner : HtmlElementDesigner
    {

        /// <summary>
        /// Shown through the control creation error service when a cell in a schema row is selected
        /// in Default mode.
        /// </summary>
        protected const string TABLE_SCHEMA_DEFINED_MESSAGE = "The selected cell is contained in a table that has a schema.  You must use the HTML Table Designer to create this control.";
        /// <summary>
        /// Assigned only by Initialize. ContainedInRowWithSchema and the size helpers dereference
        /// it, so Initialize must come first.
        /// </summary>
        private HtmlTableCellElement mHtmlTableCellElement;

        /// <summary>
        /// Typed view of the component given to Initialize.
        /// </summary>
        public HtmlTableCellElement HtmlTableCellElement
        {
            get
            {
                return mHtmlTableCellElement;
            }
        }

        #region Overridden Methods

        ///	<summary>
        ///	Initializes the designer with the element associated with it.
        ///	</summary>
        ///	<param name="component">The HtmlTableCellElement to associate with this designer.</param>
        public override void Initialize(System.ComponentModel.IComponent component)
        {
            // A component of any other type yields null and is rejected before base.Initialize
            // runs.
            this.mHtmlTableCellElement = component as HtmlTableCellElement;
            if (this.mHtmlTableCellElement == null)
                throw new Torrovio.Exceptions.BaseApplicationException("Component is not an HtmlTableCellElement.");
            base.Initialize(component);
        }

        ///	<summary>
        ///	Returns the type for the proxy control associated with this designer.
        ///	</summary>
        public override System.Type GetControlType()
        {
            // Fixed for every cell, whether or not its row has a schema.
            return typeof(RaltaRix.Adapters.Web.Controls.TableCell);
        }

        ///	<summary>
        ///	Creates default match rules for a proxy control.
        ///	</summary>
        ///	<param name="control">The control for which to create the match rules.</param>
        ///	<param name="provider">The target provider that provided the values to the match rules if a matching control was found.</param>
        /// <param name="matchRuleOption">Indicates whether to create all match rules or just those that will guarantee uniqueness.</param>
        ///	<returns>True if one or more match rules were created, false if none were created.</returns>
        public override bool CreateControlMatchRules(RaltaRix.Adapters.IMatchControl control, RaltaRix.Adapters.ITargetProvider provider, MatchRuleOption matchRuleOption)
        {
            // In a schema row both rules are created, and the result is true even if either would
            // fail validation. Neither call's return value is used.
            if (this.ContainedInRowWithSchema)
            {
                this.CreateTableSchemaRowMatchRule(control, provider);
                this.CreateTableCellColumnIndexMatchRule(control, provider);
                return true;
            }
            else
            {
                // Without a schema the chain keeps the first success. The row and column rule has
                // no precondition, so width is tried only when it fails validation, and height
                // only when width also fails or the width is 0.
                return this.CreateElementIdMatchRule(control, provider)
                    || this.CreateTableCellRowColumnMatchRule(control, provider)
                    || this.CreateTableCellWidthMatchRule(control, provider)
                    || this.CreateTableCellHeightMatchRule(control, provider);
            }
        }

        /// <summary>
        /// Creates a match rule for the row and column indexes for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="IMatchControl"/> object that provides the indexes and configuration data to the match rule when
        /// control creation occurs.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateTableCellRowColumnMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // Attempted unconditionally; only validation decides the outcome.
            return this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.TableCellRowColumnMatchRule), control, provider);
        }

        /// <summary>
        /// Creates a TableSchemaRowMatchRule object if the cell is contained in a row that has a schema.
        /// </summary>
        /// <param name="control">The control being created.</param>
        /// <param name="provider">The provider that supplies values to the various matchrule parameters when the mapper is run.</param>
        /// <returns>True if a match rule was created.</returns>
        protected override bool CreateTableSchemaRowMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // In a schema row the rule is made with CreateMatchRule, which takes no provider, and
            // success is reported without validation.
            if (this.ContainedInRowWithSchema)
            {
                // We create this regardless of whether there are problems with the rule configuration since
                // we don't want people to be creating table cell controls in the first place
                this.CreateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.TableSchemaRowMatchRule), control);
                return true;
            }
            else
            {
                // Outside a schema row, the base class decides.
                return base.CreateTableSchemaRowMatchRule(control, provider);
            }
        }

        /// <summary>
        /// Creates a TableCellColumnIndexMatchRule object if the cell is contained in a row that has a schema.
        /// </summary>
        /// <param name="control">The control being created.</param>
        /// <param name="provider">The provider that supplies values to the various matchrule parameters when the mapper is run.</param>
        /// <returns>True if a match rule was created.</returns>
        virtual protected bool CreateTableCellColumnIndexMatchRule(IMatchControl control, ITargetProvider provider)
        {
            // Both branches build the same rule type. Only the non-schema branch validates it
            // against the provider.
            if (this.ContainedInRowWithSchema)
            {
                // We create this regardless of whether there are problems with the rule configuration since
                // we don't want people to be creating table cell controls in the first place
                this.CreateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.TableCellColumnIndexMatchRule), control);
                return true;
            }
            else
            {
                return this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.TableCellColumnIndexMatchRule), control, provider);
            }
        }

        /// <summary>
        /// Creates a match rule for the cell width for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="IMatchControl"/> object that provides the indexes and configuration data to the match rule when
        /// control creation occurs.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateTableCellWidthMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool hasId = false;
            // A width of 0 skips the rule; any other width attempts it.
            if (this.HtmlTableCellElement.Width != 0)
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.TableCellWidthMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Creates a match rule for the cell height for an associated proxy control.
        /// </summary>
        /// <param name="control">
        /// The proxy control for which to create the match rule.
        /// </param>
        /// <param name="provider">
        /// An <see cref="IMatchControl"/> object that provides the indexes and configuration data to the match rule when
        /// control creation occurs.
        /// </param>
        /// <returns>
        /// true if the match rule is successfully created, otherwise false
        /// </returns>
        virtual protected bool CreateTableCellHeightMatchRule(IMatchControl control, ITargetProvider provider)
        {
            bool hasId = false;
            // A height of 0 skips the rule; any other height attempts it.
            if (this.HtmlTableCellElement.Height != 0)
                hasId = this.CreateAndValidateMatchRule(typeof(RaltaRix.Adapters.Web.MatchRules.TableCellHeightMatchRule), control, provider);
            return hasId;
        }

        /// <summary>
        /// Returns true if the given cell is contained in a row that has a schema.
        /// </summary>
        private bool ContainedInRowWithSchema
        {
            get
            {
                // Assumes the cell always has a row element, because TableRowElement is
                // dereferenced without a check. The property is recomputed on each access rather
                // than cached.
                return (this.mHtmlTableCellElement.TableRowElement.RowSchema != null);
            }
        }

        /// <summary>
        /// This method is called at the end of an interrogation and allows the implementing class to receive mouse events from the
        /// interrogation service.
        /// </summary>
        /// <param name="mode">The interrogation mode in which the mouse was released.</param>
        public override void OnMouseUp(string mode)
        {
            // All three conditions must hold: Default mode, a schema row and a selectable target.
            // Any other case, including the matching modes, goes to the base handler.
            if ((mode == "Default") && (this.ContainedInRowWithSchema) && (this.AllowSelection(mode)))
            {
                
                // The cell's rectangle is inverted on the browser server window's handle to mark
                // the rejected cell before the error is recorded.
                InterrogationHelper.Invert(this.Element.Document.InternetExplorerServer.Handle, this.Element.CalculateRectangle());
                // The error is attached to the target's control instead of the base mouse-up
                // handling, which is skipped in this branch.
                this.ControlCreationErrorService.AddError(this.Target.Control, TABLE_SCHEMA_DEFINED_MESSAGE);
            }
            else
            {
                base.OnMouseUp(mode);
            }
        }

        #endregion

    }
}
