/*
 * Extends the query condition builder with a linked control model and a QueryString that picks one
 * of three expressions from the base class. Both members are JSON-ignored, so serialization
 * carries only the base builder's state.
 */
using Newtonsoft.Json;
using Torrovio.Design.Models;

namespace Torrovio.Applications.Design.Models
{
    /// <summary>
    /// Definition for query builder model.
    /// </summary>
    public class QueryModel : QueryConditionBuilderModel
    {
        /// <summary>
        /// Gets or sets the control model.
        /// </summary>
        [JsonIgnore]
        public ControlModel ControlModel { get; set; }

        /// <summary>
        /// Gets the query string.
        /// </summary>
        [JsonIgnore]
        public string QueryString
        {
            get
            {
                // Whenever advanced mode is on, the advanced expression is used, however many
                // conditions exist.
                if (this.AdvancedConditionEnabled)
                {
                    return this.AdvancedConditionalExpression;
                }

                // Two or more conditions use the combined expression; zero or one condition falls
                // through to the default expression.
                if (this.Conditions.Count > 1)
                {
                    return this.ConditionalExpression;
                }

                return this.DefaultConditionalExpression;
            }
        }
    }
}
