/*
 * Matches a table head cell by the id of the cell schema attached to it. Initialize takes the id
 * from a sample head cell, and IsMatch compares each candidate head cell's schema id with it.
 * ToJavascript sends the id to the browser tagged table_schema_head_cell. Only
 * HtmlTableHeadCellElement targets can match, even though the rule is registered for HtmlElement.
 */
using RaltaRix.Diagnostics;
using System;
using System.ComponentModel;
using static RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// Defines a class for selecting table elements based on the id of its containing table schema cell schema. When initialized, the table schema
    /// data will contain the table element for which it was initialized.
    /// </summary>
    [MatchRuleAttribute(typeof(HtmlElement))]
    [ToolboxItem(false)]
    [Description("Table Schema Head Cell Match Rule")]
    [System.ComponentModel.DesignerCategory("Code")]
    public class TableSchemaHeadCellMatchRule : MatchRule, IJavascriptMatchRule
    {
        /// <summary>
        /// Holds the schema id recorded by Initialize or set through SchemaCellId. IsMatch compares
        /// candidates against it.
        /// </summary>
        Guid mSchemaCellId;

        [Browsable(false)]
        /// <summary>
        /// Defines the table cell id to match when this match rule is invoked. When initialized, the id value will be that of the first table found using 
        /// Findtarget.
        /// </summary>
        public Guid SchemaCellId
        {
            get { return mSchemaCellId; }
            set { mSchemaCellId = value; }
        }

        #region Overrides

        /// <summary>
        /// Returns a value indicating if the specified target matches this match rule of the same kind.
        /// </summary>
        /// <returns>True if the object is a match, otherwise false.</returns>
        public override bool IsMatch(ITarget target)
        {
            bool isMatch = false;

            HtmlTableHeadCellElement element = target as HtmlTableHeadCellElement;

            // Targets that are not head cells, and head cells without a schema, both return false
            // here without tracing. The schema null check guards the Id read below.
            if (element != null && element.CellSchema != null)
            {
                isMatch = element.CellSchema.Id == mSchemaCellId;

                if (!isMatch)
                {
                    // This trace has no fallback, so reading Control.Adapter requires the rule to
                    // be attached to a control whenever a candidate fails.
                    TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed - Schema head cell id: {1}, Target head cell schema id: {2}", this.GetType().Name, mSchemaCellId, element.CellSchema.Id));
                }
            }

            return isMatch;
        }

        /// <summary>
        /// Initializes the match rule.
        /// </summary>
        /// <param name="control">The adapter proxy containing the target.</param>
        /// <param name="target">The target for initialization.</param>
        public override void Initialize(IControl control, ITarget target)
        {
            HtmlTableHeadCellElement element = target as HtmlTableHeadCellElement;

            if (element != null && element.CellSchema != null)
            {
                this.mSchemaCellId = element.CellSchema.Id;
            }
            else
            {
                // Leaves no earlier id behind when the sample is not a head cell with a schema.
                this.mSchemaCellId = Guid.Empty;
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
            // The literal has the same shape as the plain cell rule's. Only the type tag tells the
            // browser side to look at head cells.
            return string.Format("{{\"type\":\"table_schema_head_cell\",\"id\":\"{0}\"}}", this.SchemaCellId.ToString());
        }
        #endregion
    }
}
