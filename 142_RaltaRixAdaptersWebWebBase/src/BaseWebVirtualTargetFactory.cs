/*
 * Supplies targets for web pages in virtual target factories: once the factory is created and
 * asked about a WebPage control, it returns every document known to the adapter's universal HTML
 * matching service, modal and main alike.
 */
using System.Collections.Generic;
using System.Collections;
using RaltaRix.TypeManagement;
using RaltaRix.Adapters.Virtual;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>Base factory class for all virtual targets factories</summary>
    public abstract class BaseWebVirtualTargetFactory : BaseVirtualTargetFactory, ITargetProvider
    {
        /// <summary>
        /// Overridden from <see cref="ITargetProvider"/>. The factory will always return all web documents (modal and main) when the parent
        /// <see cref="WebPage"/> is created. All document targets will contain meta data about whether or not they are modal or main.
        /// </summary>
        /// <param name="control">A <see cref="IControl"/> to use for finding targets. The supported control implementations are 
        /// <see cref="RaltaRix.Adapters.Web.WebBase.Controls.WebPage"/> and <see cref="RaltaRix.Adapters.Web.WebBase.Controls.WebDocument"/></param>
        /// <returns>A collection of matching <see cref="IWebDocument"/> targets</returns>
        public ICollection GetTargets(IControl control)
        {
            // Only a WebPage on a created factory yields targets; any other control, or a factory
            // not yet created, gets null.
            if (control is Controls.WebPage && IsCreated)
            {
                return (ICollection)HtmlUtilities.GetUniversalHtmlMatchingService(Adapter).AllDocuments;
            }
            return null;
        }

        /// <summary>
        /// Overridden from <see cref="ITargetProvider"/>
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Hidden)]
        public ICollection GetTargets(IControl control, out GetTargetsWarning warning)
        {
            // This overload never reports a warning; it clears the out parameter and delegates to
            // the one-argument GetTargets.
            warning = null;
            return GetTargets(control);
        }

    }
}
