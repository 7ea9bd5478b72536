/*
 * Gives every virtual web object, itself an IComponent, read-only links to the document target and
 * browser target it is associated with.
 */
using RaltaRix.Virtual;
using RaltaRix.Adapters.Web.WebBase.Targets;
using System.ComponentModel;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Provides a generic members that all virtual objects need.
    /// </summary>
    public interface IWebObject : IComponent
    {
        /// <summary>
        /// Retrieve the document this virtual object is associated with.
        /// </summary>
        /// <value>The document.</value>
        VirtualHtmlDocumentTarget Document
        {
            get;
        }

		/// <summary>
		/// Retrieve the browser this virtual object is associated with.
		/// </summary>
        VirtualBrowserTarget Browser
		{
			get;
		}
    }
}
