/*
 * Adapts an HTML document target to the ITargetInspector interface by passing each inspection
 * request straight on to the target's property inspection.
 */
using System.Collections.Generic;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.WebBase
{
    public class HtmlDocumentPropertyInspector : ITargetInspector
    {
        #region "Class Variables"

        /// <summary>
        /// The target associated with the inspector.
        /// </summary>
        private readonly VirtualHtmlDocumentTarget mHtmlDocumentTarget;

        #endregion

        #region "Constructors"

        /// <summary>
        /// Stores the target as given; every inspection call is delegated to it.
        /// </summary>
        public HtmlDocumentPropertyInspector(VirtualHtmlDocumentTarget target)
        {
            mHtmlDocumentTarget = target;
        }

        #endregion

        #region "Methods"

        /// <summary>
        /// Inspects the target and returns the property results.
        /// </summary>
        /// <param name="property">Not supported. Value must be an empty string.</param>
        /// <param name="includeBlankValues">A value indicating whether the results of the inspection should display any empty property values.</param>
        /// <returns>An IEnumerable of <see cref="InspectionResult"/> objects, one for each property.</returns>
        public IEnumerable<InspectionResult> InspectHtmlTarget(string property, bool includeBlankValues)
        {
            // Both the property argument and the blank-value flag are forwarded unchanged, so the
            // target alone decides the results and any filtering of empty values.
            return mHtmlDocumentTarget.InspectProperties(property, includeBlankValues);
        }

        #endregion
    }
}
