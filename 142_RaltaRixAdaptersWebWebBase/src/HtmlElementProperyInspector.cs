/*
 * Adapts an HTML element target to ITargetInspector for its properties, the counterpart of the
 * attribute inspector over the same kind of target.
 */
using System.Collections.Generic;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.WebBase
{
    public class HtmlElementProperyInspector : ITargetInspector
    {
        #region "Class Variables"

        /// <summary>
        /// The target associated with the inspector.
        /// </summary>
        private readonly VirtualHtmlElementTarget mHtmlElementTarget;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Stores the element target that every inspection is delegated to.
        /// </summary>
        public HtmlElementProperyInspector(VirtualHtmlElementTarget target)
        {
            mHtmlElementTarget = target;
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Inspects the target and returns the property results.
        /// </summary>
        /// <param name="property">Not supported. Value must be an empty string.</param>
        /// <param name="includeBlankValues">A value indicating whether the results of the inspection should display any empty property values.</param>
        /// <returns>An IEnumerable containing the <see cref="InspectionResult"/> objects found, one for each property.</returns>
        public IEnumerable<InspectionResult> InspectHtmlTarget(string property, bool includeBlankValues)
        {
            // Forwards both arguments unchanged. Unlike in the attribute inspector, the property
            // argument reaches the target here.
            return mHtmlElementTarget.InspectProperties(property, includeBlankValues);
        }

        #endregion
    }
}
