/*
 * Matches a whole table by checking it against the schema configured on the owning Table control.
 * IsMatch hands the candidate to a TableSchemaMatcher and times the check for verbose tracing. On
 * success it stores the matcher's cache on the element. ToJavascript embeds that same schema's own
 * JavaScript form. The rule keeps no state of its own, because the schema is read from the control
 * each time.
 */
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Diagnostics;
using System;
using System.ComponentModel;
using static RaltaRix.Diagnostics.Diagnostic;

namespace RaltaRix.Adapters.Web.MatchRules
{
    /// <summary>
    /// Defines a class for selecting table elements matching the table schema for a table support control. When initialized, the table schema
    /// data will be initialized based on the configuration of the parent Table support control.
    /// </summary>
    [MatchRuleAttribute(typeof(HtmlTableElement))]
    [ToolboxItem(false)]
    [Description("Table Schema Match Rule")]
    [System.ComponentModel.DesignerCategory("Code")]
    public class TableSchemaMatchRule : MatchRule, IJavascriptMatchRule
    {
        #region Overrides

        /// <summary>
        /// Returns a value indicating if the specified target matches this match rule of the same kind.
        /// </summary>
        /// <returns>True if the object is a match, otherwise false.</returns>
        public override bool IsMatch(ITarget target)
        {
            HtmlTableElement element = target as HtmlTableElement;
            bool isMatch = false;

            if (element != null)
            {
                // Measures wall-clock time around the match. The result is reported at verbose
                // level for both outcomes.
                DateTime start = DateTime.Now;
                TableSchemaMatcher matcher = new TableSchemaMatcher(element);
                // The schema is read through TableControl, so the owning control must be a Table.
                // Otherwise TableControl is null and this line throws.
                isMatch = matcher.PerformMatching(this.TableControl.Schema);
                TimeSpan stop = DateTime.Now - start;
                 
                string message = string.Format("Table matching required {0} milliseconds. isMatch={1}",stop.TotalMilliseconds,isMatch);
                TraceVerbose(TraceCategory.MATCHING, this.Control.Adapter, this.Control, message);

                if (isMatch)
                {
                    // The cache is stored only on success. A failed match leaves the element's
                    // existing cache untouched.
                    element.TableSchemaMatchingCache = matcher.MatchingCache;
                }
                else
                {
                    TraceInfo(TraceCategory.MATCHING, this.Control.Adapter, this.Control, string.Format("{0} failed", this.GetType().Name));
                }
            }

            return isMatch;
        }

        /// <summary>
        /// Gets the table support control for which this match rule is associated.
        /// </summary>
        public Table TableControl
        {
            // The as cast returns null, instead of throwing, when the owning control is not a
            // Table.
            get { return this.Control as Table; }
        }

        #endregion

        #region IJavascriptMatchRule implementation
        /// <summary>
        /// Returns a Javascript object literal containing a Json representation of this match rule.
        /// </summary>
        /// <returns>A string containing a Json object literal representation of this match rule.</returns>
        public string ToJavascript()
        {
            // The schema text is inserted without quotes, so Schema.ToJavascript must itself
            // produce a JSON value.
            return string.Format("{{\"type\":\"table_schema\",\"schema\":{0}}}", this.TableControl.Schema.ToJavascript());
        }
        #endregion
    }
}
