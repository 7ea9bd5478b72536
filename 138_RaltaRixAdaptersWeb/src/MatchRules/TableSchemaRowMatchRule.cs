/*
 * Matches any element that sits inside a table row whose row schema has a given id.
 * GetContainerRow walks up from an element to the nearest row that carries a schema, and both
 * Initialize and IsMatch use it. As a result, a cell, or anything inside a cell, is matched by the
 * row around it. Initialize records that row's schema id, IsMatch compares the candidate's row id
 * with it, and ToJavascript sends the id tagged table_schema_row.
 */
using RaltaRix.Diagnostics;
using System;
using System.ComponentModel;
using static RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// Defines a class for selecting table section row based on the id of its containing table schema row schema. When initialized, the table schema
    /// data will contain the row element for which it was initialized.
    /// </summary>
    [MatchRuleAttribute(typeof(HtmlElement))]
    [ToolboxItem(false)]
    [Description("Table Section Row Match Rule")]
    [System.ComponentModel.DesignerCategory("Code")]
    public class TableSchemaRowMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Defines the schema id for matching when this match rule is invoked. When initialized, the id value will be that of the fir table row found using 
        /// Findtarget.
        /// </summary>
        Guid mSchemaRowId;

        /// <summary>
        /// Gives public access to the recorded row schema id while hiding it from property
        /// browsers.
        /// </summary>
        [Browsable(false)]
        public Guid SchemaRowId
        {
            get { return mSchemaRowId; }
            set { mSchemaRowId = value; }
        }

        #region Overrides

        /// <summary>
        /// Returns a value indicating if the specified target matches this match rule of the same kind.
        /// </summary>
        /// <returns>True if the object is a match, otherwise false.</returns>
        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;
            HtmlElement element = target as HtmlElement;

            if (element != null)
            {
                // An element outside any schema-bearing row yields null here and falls through as
                // a non-match without tracing.
                HtmlTableRowElement row = GetContainerRow(element);

                if (row != null)
                {
                    // RowSchema is non-null here because GetContainerRow only returns rows that
                    // carry a schema.
                    isMatch = row.RowSchema.Id == mSchemaRowId;

                    if (!isMatch)
                    {
                        TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed - Schema row id: {1}, Target row schema id: {2}", this.GetType().Name, mSchemaRowId, row.RowSchema.Id));
                    }
                }
            }

            return isMatch;
        }

        /// <summary>
        /// The walk starts at the element itself, so a row passed in is returned directly.
        /// Otherwise each Parent is tried in turn. For a span inside a cell inside a row with a
        /// schema, the walk visits span, then cell, then row, and returns the row. A row without a
        /// schema is skipped and the walk continues upward, and reaching the top returns null.
        /// </summary>
        private static HtmlTableRowElement GetContainerRow(HtmlElement element)
        {
            while (element != null)
            {
                HtmlTableRowElement row = element as HtmlTableRowElement;

                if (row != null && row.RowSchema != null)
                {
                    return row;
                }

                element = element.Parent;
            }

            return null;
        }

        /// <summary>
        /// Initializes the match rule.
        /// </summary>
        /// <param name="control">The adapter proxy containing the target.</param>
        /// <param name="target">The target for initialization.</param>
        public override void Initialize(IControl control, ITarget target)
        {
            // The as cast turns a target that is not an HtmlElement into null, which
            // GetContainerRow treats as having no row.
            HtmlTableRowElement row = GetContainerRow(target as HtmlElement);

            if (row != null)
            {
                this.mSchemaRowId = row.RowSchema.Id;
            }
            else
            {
                // Clears any id from an earlier initialization when no schema-bearing row encloses
                // the target.
                this.mSchemaRowId = Guid.Empty;
            }
        }

        #endregion

        #region IJavascriptMatchRule implementation
        /// <summary>
        /// Returns a Javascript object literal containing a Json representation of this match rule.
        /// </summary>
        /// <returns>A string containing a Json object literal representation of this match rule.</returns>
        public string ToJavascript()
        {
            return string.Format("{{\"type\":\"table_schema_row\",\"id\":\"{0}\"}}", this.SchemaRowId.ToString());
        }
        #endregion
    }
}
