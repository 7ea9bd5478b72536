/*
 * Adapts an HTML element target to ITargetInspector, reporting the element's attributes rather
 * than its properties.
 */
using System.Collections.Generic;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.WebBase
{
    public class HtmlElementAttributeInspector : ITargetInspector
    {
        #region "Class Variables"

        /// <summary>
        /// The target associated with this inspector.
        /// </summary>
        private readonly VirtualHtmlElementTarget mHtmlElementTarget;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Holds the element whose attributes every inspection call reads.
        /// </summary>
        public HtmlElementAttributeInspector(VirtualHtmlElementTarget target)
        {
            mHtmlElementTarget = target;
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Inspects the target and returns the attribute results.
        /// </summary>
        /// <param name="property">Not supported. Value must be an empty string.</param>
        /// <param name="includeBlankValues">A value indicating whether the results of the inspection should display any empty attribute values.</param>
        /// <returns>A list of <see cref="InspectionResult"/> objects, one for each attribute.</returns>
        public IEnumerable<InspectionResult> InspectHtmlTarget(string property, bool includeBlankValues)
        {
            // The property argument is not passed on, and only includeBlankValues reaches the
            // target, so the result does not depend on the property value.
            return mHtmlElementTarget.InspectAttributes(includeBlankValues);
        }

        #endregion
    }
}
