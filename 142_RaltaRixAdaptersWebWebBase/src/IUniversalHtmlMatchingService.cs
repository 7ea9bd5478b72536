/*
 * Defines the service that registers and matches the HTML documents of a virtual browser, then
 * answers lookups over the matched set. RegisterDocument and MatchDocument each work on one
 * VirtualHtmlDocumentTarget. The results are then read as lists through AllDocuments and
 * TopLevelDocuments, or looked up by broker id or by load time. Two events report when the
 * top-level document is destroyed and when a new virtual browser has been swapped in. MatchTarget
 * and DialogParentControl take matching beyond documents to any ITarget and its IControl values.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual.Web.Interfaces;

namespace RaltaRix.Adapters.Web.WebBase
{
	/// <summary>
	/// Interface for managing the matching of html dom to raltarix matching
	/// </summary>
	public interface IUniversalHtmlMatchingService : IHtmlMatchingServiceBase
	{
        #region Events

        /// <summary>
        /// This event is called when the DOM document is destroyed. That is, typically, when the user/testscript switches
        /// to a different page (like surfing around the web browser).
        /// NOTE: This event is only relevant when the virtual browser is the toplevel target (as opposed to being embedded,
        /// as in an HTA application or is attached to an existing CHWND and is titled IEFrame)
        /// In the case of an embedded browser (as in an HTA application or attaching to an existing CHWND), the root level
        /// document is never destroyed, since "webbase" doesn't manage the document lifetime. Rather the webbrowser
        /// object creator is responsible for closing the webbrowser object.
        /// </summary>
		event Action TopLevelDocumentDestroyed;

        /// <summary>
        /// This event signifies that a new virtual browser target was created (and swapped in) as a result of a
        /// NewWindow event. This is the first time we've "seen" the virtual browser, and thus the client may need to query
        /// the VirtualBrowser property if it wants to retain it.
        /// At the time of this event, the client should:
        /// - Instantiate an raltarix browser target (since there isn't one) and refer to that in the HCG.
        /// - Make the event registrations on the retrieved VirtualBrowser. Failing to do this means no HTML Dom
        /// events will be captured and possible unexpected results.
        /// HISTORY: Prior to .net rich web browser porting, "webbase" was responsible for bullet point 1 above.
        ///			  However with the porting we don't instantiate targets. We just create/swap the various
        ///			  webbrowser objects. 
        /// </summary>
        event Action VirtualBrowserCreated;

		/// <summary>
		/// Retrieve the virtual browser used internally by the matching service. This may be the same as the virtual browser
        /// target, or it may be different, depending on whether the browser is embedded or toplevel.
        /// GOTCHA: Setting this property can have unintended consequences when dealing with toplevel virtual browsers
        ///			that were created via a "NewWindow" request (from the browser). These have virtual browser instances
        ///			that are created internally by the virtual browser module. If you swap one of these, you will not be swapping
        ///			the actual instance "within" the virtual browser module. In this (common) scenario you should only use 
        ///			this property to get the internal virtual browser instance. To set, you need to know about the internals
        ///			of the virtual browser framework, and use the VirtualBrowser::SwapInToplevel. This restriction 
        ///			may change in future releases.
		/// </summary>
		VirtualBrowserTarget VirtualBrowser
		{
			// Clients that want to keep the browser should read this after VirtualBrowserCreated
			// fires, because the service has swapped in a new instance at that point.
			get;
			// Assigning changes only the service's own reference; for a NewWindow browser, the
			// instance held inside the virtual browser module stays as it was, so the two can
			// drift apart.
			set;
		}

        #region Generic Matching Methods

        /// <summary>
        /// Registers a single document with the matching service.
        /// </summary>
        /// <param name="document">The document.</param>
        void RegisterDocument(VirtualHtmlDocumentTarget document);

        /// <summary>
        /// Performs matching for a single document.
        /// </summary>
        /// <param name="document"></param>
        void MatchDocument(VirtualHtmlDocumentTarget document);

        #endregion

        /// <summary>
        /// All the matched documents.
        /// </summary>
        IList<VirtualHtmlDocumentTarget> AllDocuments
        {
            // Covers frame documents as well, which TopLevelDocuments leaves out.
            get;
        }

        /// <summary>
        /// Returns all the toplevel documents (frames not counted as toplevel).
        /// </summary>
        IList<VirtualHtmlDocumentTarget> TopLevelDocuments
        {
            // Returned as an IList, so callers can count and index the top-level documents
            // directly.
            get;
        }

		/// <summary>
		/// Returns the toplevel document, given the browserid Dom information
		/// </summary>
		/// <param name="documentBrokerId"></param>
		/// <returns></returns>
        VirtualHtmlDocumentTarget GetTopLevelDocument(int documentBrokerId);

        /// <summary>
        /// Returns the matching document object given the ID.
        /// </summary>
        /// <param name="documentBrokerId"></param>
        /// <returns></returns>
        VirtualHtmlDocumentTarget GetDocumentFromBrokerId(ulong documentBrokerId);

        /// <summary>
        /// Returns all the documents whose load event is later than the given timestamp.
        /// The timestamp needs to be local to this machine.
        /// </summary>
        /// <param name="timestamp">starting TimeStamp</param>
        /// <param name="toplevelOnly">Get only cross domains or all documents which are
        /// created.</param>
        /// <returns></returns>
        IList<VirtualHtmlDocumentTarget> GetDocumentsCreatedSince(DateTime timestamp, double tolerance, bool toplevelOnly = false);

        #endregion

        /// <summary>
        /// Takes a target and an array of IControl values; unlike MatchDocument, it accepts any
        /// ITarget rather than only a document target.
        /// </summary>
        void MatchTarget(ITarget target, IControl[] controls);
        /// <summary>
        /// Read-only, so clients can query but not replace the IControl given as the dialog parent.
        /// </summary>
        IControl DialogParentControl { get; }
    }
}
