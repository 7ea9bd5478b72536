/*
 * Tracks the HTML browsers and documents that the surrounding web adapter discovers, and matches
 * each loaded document against WebPage controls through the site's IMatchingService. Registration
 * adds an object to a locked list, subscribes to its Disposed event and, when the IE server
 * reports that the load already happened, replays the load and matches at once. MatchBrowser and
 * MatchDocument move themselves onto the process thread, skip documents that are not yet
 * Interactive, and try candidate WebPage sources one after another until the document reports
 * IsAttached. Frame browsers found in a matched document are registered in turn, so matching
 * spreads down through nested frames. Readers take snapshots of the lists under their locks, and
 * then drop entries that throw or are not ready.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using RaltaRix.Collections;
using RaltaRix.Adapters.Windows;
using RaltaRix.Virtual;
using RaltaRix.Adapters.Web.Controls;
using System.ComponentModel;
using RaltaRix.Diagnostics;
using System.Text.RegularExpressions;
using SHDocVw;
using mshtml;
using RaltaRix.Design;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// Holds two lists shared across threads, mBrowsers and mDocuments, each guarded by locking the
	/// list itself; every reader copies the list to an array under the lock before iterating.
	/// </summary>
	public class HtmlMatchingService : IHtmlMatchingService, IHtmlMatchingServiceBase, IDisposable
	{
		private IMatchingService mMatchingService;
		private IWindowsProcess mWindowsProcess;
		private List<HtmlDocument> mDocuments = null;
		private List<HtmlBrowser> mBrowsers = null;
		/// <summary>
		/// The delegates are created once in the constructor so that cross-thread calls can hand
		/// the same instance to the process's Invoke or BeginInvoke.
		/// </summary>
		private MatchBrowserDelegate mMatchBrowserDelegate = null;
		private MatchDocumentDelegate mMatchDocumentDelegate = null;
		private ISite mSite;
		private IAdapter mAdapter;
		private MicrosoftHtmlEventHelper mMicrosoftHtmlEventHelper;
		/// <summary>
		/// True only while MatchDocument is running, including while it blocks in Invoke waiting
		/// for the process thread; AreDocumentsMatching reports it.
		/// </summary>
		private bool mMatchingDocument = false;

		/// <summary>
		/// Both required services are resolved from the site up front and the constructor throws
		/// ServiceNotAvailableException if either is missing, so later methods use them without
		/// null checks.
		/// </summary>
		public HtmlMatchingService(IAdapter adapter, ISite site)
		{
			mSite = site;
      mAdapter = adapter;
      mWindowsProcess = mSite.GetService(typeof(IWindowsProcess)) as IWindowsProcess;
      if (mWindowsProcess == null)
        throw new ServiceNotAvailableException(typeof(IWindowsProcess));

      mMatchingService = mSite.GetService(typeof(IMatchingService)) as IMatchingService;
      if (mMatchingService == null)
        throw new ServiceNotAvailableException(typeof(IMatchingService));

      this.mMicrosoftHtmlEventHelper = new MicrosoftHtmlEventHelper(mSite);
			this.mBrowsers = new List<HtmlBrowser>();
			this.mDocuments = new List<HtmlDocument>();
			this.mMatchBrowserDelegate = new MatchBrowserDelegate(this.MatchBrowser);
			this.mMatchDocumentDelegate = new MatchDocumentDelegate(this.MatchDocument);
		}

    #region IDisposable
		/// <summary>
		/// Only drops references. Once Dispose has run, the lists are null; the disposal handlers
		/// check for that before locking.
		/// </summary>
		public void Dispose()
		{
			mSite = null;
			mAdapter = null;
			mWindowsProcess = null;
			mMatchingService = null;
			mBrowsers = null;
			mDocuments = null;
			mMicrosoftHtmlEventHelper = null;
		}
		#endregion

		/// <summary>
		/// Builds a new list on each call from browser documents and registered documents, frames
		/// included.
		/// </summary>
		public IList<HtmlDocument> AllDocuments
		{
			get
			{
				return this.GetDocumentsInternal(false);
			}
		}

    /// <summary>
    /// Null when the adapter is not a WebAdapter; callers check for null before registering or
    /// unregistering browsers through it.
    /// </summary>
    protected WebAdapter WebAdapter
    {
      get
      {
        return mAdapter as WebAdapter;
      }
    }

    protected List<HtmlDocument> Documents
    {
      get
      {
        return mDocuments;
      }
    }

    protected List<HtmlBrowser> Browsers
    {
      get
      {
        return mBrowsers;
      }
    }

    protected MicrosoftHtmlEventHelper MicrosoftHtmlEventHelper
    {
      get
      {
        return mMicrosoftHtmlEventHelper;
      }
    }


		#region HTML Object Registration/Matching

		/// <summary>
		/// Signatures that match MatchBrowser and MatchDocument, used to marshal those calls onto
		/// the process thread.
		/// </summary>
		protected delegate void MatchBrowserDelegate(HtmlBrowser browser);
		protected delegate void MatchDocumentDelegate(HtmlDocument document);

		/// <summary>
		/// A null browser, or one already in the list, does nothing; only the first registration
		/// hooks Disposed and calls WebAdapter.RegisterBrowser.
		/// </summary>
		public void RegisterBrowser(HtmlBrowser browser)
		{
			if (browser == null)
				return;

			bool addedBrowser;

			// Only the check and the add are done under the lock; the adapter call, event hookup
			// and matching below run after the lock is released.
			lock(this.Browsers)
			{
				addedBrowser = !this.Browsers.Contains(browser);

				if (addedBrowser)
				{
          this.Browsers.Add(browser);
				}
			}

      if (addedBrowser)
      {
        if(this.WebAdapter != null)
          this.WebAdapter.RegisterBrowser(browser);

        browser.Disposed += this.OnBrowserDisposed;

        DocumentLastLoad lastLoad;
        // When the IE server says the load already took place, the DocumentLoaded change is
        // replayed with the recorded load time before matching, because the usual completion event
        // will not arrive for this browser.
        if (browser.InternetExplorerServer.ShouldMatchDuringRegistration(browser.DocumentId, out lastLoad))
        {
          Diagnostic.TraceVerbose(string.Format("[DGL] InternetExplorerService.RegisterBrowser({0:X8}) - " +
              "Matching Browser", browser.DocumentId));

          // Let the document know it has been loaded...Are suppose to get the DocCompleteNavigate2 event
          // instead of this DocumentComplete.  For web controls And now more IE controls we use this to
          // match the document so I need to call back with the documentloaded event.  I do so with the last
          // document load time from IE server.  Which is set when we are matching...
          browser.Document.HandleDocumentChange(HtmlDocumentPendingChangeType.DocumentLoaded, lastLoad.Time);

          // Match the browser now just as we would for the DocumentComplete event...
          this.MatchBrowser(browser);
        }
      }
		}

		/// <summary>
		/// Same pattern as RegisterBrowser, but without adapter registration; MatchDocument also
		/// calls this, and the Contains check stops a second subscription to Disposed.
		/// </summary>
		public void RegisterDocument(HtmlDocument document)
		{
			if (document == null)
				return;

			bool addedDocument;

			lock(this.Documents)
			{
				addedDocument = !this.Documents.Contains(document);

				if (addedDocument)
				{
					this.Documents.Add(document);
				}
			}

      if (addedDocument)
      {
        document.Disposed += this.OnDocumentDisposed;

        DocumentLastLoad lastLoad;
        // Replays the load with the IE server's recorded time, then matches, for a document whose
        // load finished before it was registered.
        if (document.InternetExplorerServer.ShouldMatchDuringRegistration(document.DocumentId, out lastLoad))
        {
          // Let the document know it has been loaded.
          document.HandleDocumentChange(HtmlDocumentPendingChangeType.DocumentLoaded, lastLoad.Time);

          // And indicate/match the document now just as we would
          // if we got the DocComplete event....
          this.MatchDocument(document);
        }
      }
		}

		/// <summary>
		/// Called from other threads as well, so it queues itself with BeginInvoke and returns at
		/// once; the matching then happens later on the process thread.
		/// </summary>
		public void MatchBrowser(HtmlBrowser browser)
		{
			// IInternetExplorerServer funcs can be called by other threads...make sure we're on the right one.
			if (this.mWindowsProcess.InvokeRequired)
			{
				this.mWindowsProcess.BeginInvoke(this.mMatchBrowserDelegate, new object[] { browser });

				return;
			}

      try
      {
        // The checks run in order: an uninitialized browser or a missing document ends the call
        // before anything is hooked or matched.
        ReadyState readyState = browser.ReadyState;
        Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null, string.Format("HtmlMatchingService.MatchBrowser - ReadyState={0}", readyState));

        // Make sure we have been initialized before doing anything
        if (readyState == ReadyState.Uninitialized)
        {
          Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null,
            "HtmlMatchingService.MatchBrowser - Aborting: browser is uninitialized");
          return;
        }
        // Get the new document for the browser if one exists
        else if (browser.Document == null)
        {
          Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null,
            "HtmlMatchingService.MatchBrowser - Aborting: no document to match");
          return;
        }

        // If the document is in the process of being loaded, abort
        // and otherwise this will mean a matching can be delayed.
        ReadyState docReadyState = browser.Document.ReadyState;

        if (docReadyState < ReadyState.Interactive)
        {
          Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null,
              string.Format("HtmlMatchingService.MatchBrowser - Aborting matching of Document ID: {0}, " +
              "ReadyState={1}", browser.Document.DocumentIdAsString, docReadyState));
          // A document that has not reached Interactive is unloaded from the browser, so a later
          // call picks up a fresh document instead of keeping a half-loaded one.
          browser.UnloadDocument();
          return;
        }

        Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null,
            string.Format("HtmlMatchingService.MatchBrowser - Document ID: {0}, ReadyState={1}",
            browser.Document.DocumentIdAsString, docReadyState));
        // Hooks the document's events before matching, so a document that is already attached
        // still has its state changes followed.
        this.MicrosoftHtmlEventHelper.HandleDocument(browser.Document);

        #region match document

        //Retry matching the web page if there is one
        if (browser.Document.WebPage != null)
        {
          Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null,
            "HtmlMatchingService.MatchBrowser - Retrying matching of web page");

          // Match any controls underneath the existing web page
          // that were not, typically in frames (don't know for sure, 
          // but I think dynamically added to the page wouldn't
          // work either.
          this.RetryMatching(browser.Document.WebPage);

          //Send the loaded event for the renamed web page
          browser.Document.WebPage.FireLoadedEvent();
        }
        else
        {
          bool isFrame = browser.IsFrame;
          // A top-level browser always counts as visible; only frames read the Visible flag.
          bool isVisible = isFrame ? browser.Visible : true;

          Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null,
            string.Format("HtmlMatchingService.MatchBrowser - isFrame={0}, isVisible={1}", isFrame, isVisible));

          // Only match the browser if it is a top-level frame, or is a visible frame.  Normal
          // frames do not load their content until they are made visible.  This is equivalent to
          // the logic we used to have in IE 5.  We can not rely upon the "Busy" flag because frames
          // in IE 6 seem to set the busy flag when the page loads (even when they are not visible).
          if (!isFrame || isVisible)
          {
            // Candidate sources are tried from broadest to narrowest: the adapter's global pages,
            // then the IE server control's global pages, then every WebPage under the frame
            // element or server control. Each later attempt runs only while IsAttached is still
            // false.
            this.mMatchingService.MatchTarget(browser.Document, EnumerateGlobalWebPages(mAdapter, browser.Document));

            // If we're not attached, try the known container for the document.
            if (!browser.Document.IsAttached)
            {
              IControl mainControl = browser.InternetExplorerServer.Control;
              if (mainControl != null)
                this.mMatchingService.MatchTarget(browser.Document, EnumerateGlobalWebPages(mainControl));
            }

            // Try to match any frames that contain global web pages as descendents
            // (that is, we can reuse the logic used to match a reattached document).
            // We have to do this because we can't rely on any order of events.
            if (!browser.Document.IsAttached)
            {
              // A frame is matched against pages under its own frame element, and a top-level
              // browser against pages under the IE server control.
              IControl hostControl = browser.IsFrame ? browser.FrameElement.Control : browser.InternetExplorerServer.Control;
              if (hostControl != null)
              {
                this.mMatchingService.MatchTarget(browser.Document, EnumerateWebPages(hostControl));
              }
            }


            if (!browser.Document.IsAttached)
            {
              Diagnostic.TraceVerbose(TraceCategory.WEB,
                this.WebAdapter, null, "HtmlMatchingService.MatchBrowser - Unable to match document to any controls.");
            }
          }
          else
          {
            Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null,
              "HtmlMatchingService.MatchBrowser - Not matching browser frame at this time because it's invisible.");
          }
        }
        #endregion

        // Runs whether matching succeeded or not, so nested frame browsers are registered, and may
        // be matched, even when this document stayed unattached.
        this.RegisterBrowsersInDocument(browser.Document);
      }
      catch (Exception e)
      {
        // When the target process has already exited, the error is only traced. Ignorable web
        // errors are traced as warnings. Anything else is passed to RaiseException.
        if (mWindowsProcess.HasExited)
        {
          Diagnostic.TraceWarning("Exception happened during matching.  This exception will be ignored because the process has already exited.");
          Diagnostic.TraceVerbose(e.ToString());
        }
        else if (WebAdapter.IsIgnorableWebException(e))
        {
          Diagnostic.TraceWarning(TraceCategory.WEB, mAdapter, null, string.Format("HtmlMatchingService.MatchBrowser : {0} occurred for browser", e.GetType().Name));
          Diagnostic.TraceVerbose(TraceCategory.WEB, mAdapter, null, e.ToString());
        }
        else
        {
          mWindowsProcess.RaiseException(e);
        }
      }
    }

		/// <summary>
		/// Unlike MatchBrowser, the ready state is read before switching threads, and the switch
		/// uses the blocking Invoke, so the caller waits until matching is done.
		/// </summary>
		public void MatchDocument(HtmlDocument document)
		{
			try
			{
				this.mMatchingDocument = true;

        // If the document is in the process of being loaded, abort
        // and otherwise this will mean a matching can be delayed.
        ReadyState docReadyState = document.ReadyState;
        Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null, $"HtmlMatchingService.MatchDocument - ReadyState={docReadyState}");

        // Make sure we have been initialized before doing anything
        if (docReadyState < ReadyState.Interactive)
        {
          Diagnostic.TraceVerbose(TraceCategory.WEB, this.WebAdapter, null, $"HtmlMatchingService.MatchDocument - ReadyState={docReadyState}: Aborting matching!");
          return;
        }

        // Make sure we're on the main thread
        if (this.mWindowsProcess.InvokeRequired)
        {
          // The marshalled call runs the whole method again on the process thread, so the flag is
          // set there as well, and each finally clears it.
          this.mWindowsProcess.Invoke(this.mMatchDocumentDelegate, new object[] { document });
          return;
        }

        try
        {
          //Listen for the state change event
          this.MicrosoftHtmlEventHelper.HandleDocument(document);

          if (document.WebPage != null)
          {
            // Match any controls underneath the existing web page
            // that were not, typically in frames (don't know for sure, 
            // but I think dynamically added to the page wouldn't
            // work either.
            this.RetryMatching(document.WebPage);
            document.WebPage.FireLoadedEvent();
          }
          else
          {
            // Only two sources are tried here: the adapter's global pages, then every WebPage
            // under the IE server control, without the IsGlobal filter.
            this.mMatchingService.MatchTarget(document, EnumerateGlobalWebPages(mAdapter, document));

            //If we're not attached, try the known container for the document.
            if (!document.IsAttached)
            {
              IControl mainControl = document.InternetExplorerServer.Control;
              if (mainControl != null)
                this.mMatchingService.MatchTarget(document, EnumerateWebPages(mainControl));
            }
          }

          // Registering after matching adds the document to the list and hooks Disposed; the
          // Contains check keeps repeat calls harmless.
          this.RegisterDocument(document);
          this.RegisterBrowsersInDocument(document);
        }
        catch (Exception e)
        {
          if (WebAdapter.IsIgnorableWebException(e))
          {
            Diagnostic.TraceWarning(TraceCategory.WEB, mAdapter, null, "HtmlMatchingService.MatchDocument : " + e.GetType().Name + " occurred for browser");
            Diagnostic.TraceVerbose(TraceCategory.WEB, mAdapter, null, e.ToString());
          }
          else
          {
            mWindowsProcess.RaiseException(e);
          }
        }
      }
			finally
			{
				this.mMatchingDocument = false;
			}
		}

		/// <summary>
		/// Looks up the browser by id and returns its document through DocumentWithoutReadyState;
		/// returns null when no registered browser has that id.
		/// </summary>
		public HtmlDocument GetDocumentById(uint documentId)
		{
			HtmlBrowser browser = this.GetBrowserById(documentId);

			if (browser != null)
				return browser.DocumentWithoutReadyState;

			return null;
		}

		/// <summary>
		/// Linear scan over a snapshot; the first browser whose DocumentId equals the argument
		/// wins.
		/// </summary>
		public HtmlBrowser GetBrowserById(uint documentId)
		{
			foreach (HtmlBrowser browser in this.GetSafeBrowserList())
			{
				if (browser.DocumentId == documentId)
					return browser;
			}

			return null;
		}

		/// <summary>
		/// Each frame browser is registered separately, so an ignorable error on one frame is
		/// traced and the loop carries on with the next; any other error is rethrown.
		/// </summary>
		private void RegisterBrowsersInDocument(HtmlDocument document)
		{
			if (document == null)
				return;

			foreach (HtmlFrameElement frame in document.AllFrames)
			{
				try
				{
					this.RegisterBrowser(frame.FrameBrowser);
				}
				catch(Exception e)
				{
          if (WebAdapter.IsIgnorableWebException(e))
          {
            Diagnostic.TraceWarning(TraceCategory.WEB, mAdapter, null, $"HtmlMatchingService.RegisterBrowsersInDocument : {e.GetType().Name} occurred while registering browsers in the document");
            Diagnostic.TraceVerbose(TraceCategory.WEB, mAdapter, null, e.ToString());
          }
          else
            throw;
        }
			}
    }

		#endregion

		/// <summary>
		/// Unregisters the browser from the adapter and removes it from the list, so GetBrowserById
		/// no longer returns it.
		/// </summary>
		protected void OnBrowserDisposed(object sender, EventArgs args)
		{
			HtmlBrowser browser = sender as HtmlBrowser;

			if (browser != null)
			{
				if(this.WebAdapter != null)
					this.WebAdapter.UnRegisterBrowser(browser);

				if (this.Browsers != null)
				{
					lock(this.Browsers)
					{
						this.Browsers.Remove(browser);
					}
				}
			}
		}

		/// <summary>
		/// The list is null after Dispose, so the lock is taken only while it still exists.
		/// </summary>
		protected void OnDocumentDisposed(object sender, EventArgs args)
		{
			HtmlDocument document = sender as HtmlDocument;

			if (document != null)
			{
        if (this.Documents != null)
        lock (this.Documents)
        {
          if (this.Documents.Contains(document))
            this.Documents.Remove(document);
        }
      }
		}
    
		/// <summary>
		/// Enumerates all WebPages in a container.  This method does not go deeper into the heirarchy.
		/// </summary>
		protected static IEnumerable<global::RaltaRix.Adapters.Web.Controls.WebPage> EnumerateWebPages(IControl control)
		{
			// Looks only at direct children; nested WebPages are not returned.
			foreach (IControl child in control.Controls)
			{
				if (child is WebPage)
					yield return (WebPage)child;
			}
		}

    /// <summary>
    /// Gets a list of WebPages that can be assigned to a document belonging to a container control.
    /// </summary>
    protected static IEnumerable<IControl> EnumerateGlobalWebPages(IAdapter adapter, HtmlDocument document)
    {
      // When the adapter is an IEdgeIEMonitor, the candidates come from GetAllLegacyWebPages for
      // this document; otherwise they are the adapter's top-level WebPage controls, with no
      // IsGlobal filter.
      IEdgeIEMonitor monitor = adapter as IEdgeIEMonitor;

      if(monitor != null)
      {
        foreach(IControl control in monitor.GetAllLegacyWebPages(document))
        {
          yield return control;
        }
      }
      else
      {
        foreach (IControl control in adapter.Controls)
        {
          if (control is WebPage)
            yield return control;
        }
      }
    }

    /// <summary>
    /// Gets the Web Pages that should be attached to a newly created document.
    /// </summary>
    protected static IEnumerable<global::RaltaRix.Adapters.Web.Controls.WebPage> EnumerateGlobalWebPages(IControl control)
    {
      // Direct children only, and of those only WebPages whose IsGlobal is true.
      foreach (IControl child in control.Controls)
      {
        if (child is WebPage && ((WebPage)child).IsGlobal)
          yield return (WebPage)child;
      }
    }
		/// <summary>
		/// Walks down through children that cannot match yet and stops at the first matchable child
		/// on each path. That child is matched against its parent's Target when the target is an
		/// ITargetProvider, and skipped when it is not.
		/// </summary>
		protected void RetryMatching(IControl control)
		{
			foreach (IControl child in control.Controls)
			{
				if (!child.CanMatch)
				{
					this.RetryMatching(child);
				}
				else
				{
          ITargetProvider targetProvider = control.Target as ITargetProvider;
          if (targetProvider != null)
            this.mMatchingService.MatchControl(child, targetProvider, false);
				}
			}
		}

		/// <summary>
		/// Probes the top-level assembled document objects to determine whether or not any of them are currently being rematched.
		/// </summary>
		public bool AreDocumentsMatching()
		{
			// Returns true if a MatchDocument call is running or any registered document reports
			// IsRematchingElements; the document list is copied under its lock before the
			// properties are read.
			if (this.mMatchingDocument)
				return true;

			HtmlDocument[] documents;

			lock(this.Documents)
			{
				documents = this.Documents.ToArray();
			}

			foreach (HtmlDocument doc in documents)
			{
				if (doc.IsRematchingElements)
					return true;
			}

			return false;
		}

		/// <summary>
		/// Converts the combined document list to the target interface, excluding frames when
		/// topLevelOnly is true.
		/// </summary>
		public IList<IHtmlDocumentTarget> GetHtmlDocuments(bool topLevelOnly)
		{
			return this.GetDocumentsInternal(topLevelOnly).ToList<IHtmlDocumentTarget>();
		}

		/// <summary>
		/// Gets the browsers in a thread-safe manner.
		/// </summary>
		private HtmlBrowser[] GetSafeBrowserList()
		{
			// The copy lets callers iterate and call into browsers without holding the lock, so
			// registration and disposal on other threads are not blocked.
			HtmlBrowser[] browsers;

			lock (this.Browsers)
			{
				browsers = this.Browsers.ToArray();
			}

			return browsers;
		}

		/// <summary>
		/// Adds a browser's document only when the browser is visible, the document exists and is
		/// at least Interactive. With topLevelOnly, frame browsers are skipped too.
		/// </summary>
		private void AddBrowserDocumentsToList(ICollection<HtmlDocument> list, bool topLevelOnly)
		{
			foreach (HtmlBrowser browser in this.GetSafeBrowserList())
			{
				try
				{
					if (browser.Visible == true
						&& browser.Document != null &&
						browser.Document.ReadyState >= ReadyState.Interactive)
					{
            if (!topLevelOnly || !browser.IsFrame)
            {
              Diagnostic.TraceVerbose(TraceCategory.WEB, string.Format("AddBrowserDocumentsToList - Adding Browser:{0}", browser));
              list.Add(browser.Document);
            }
          }
				}
				catch (Exception e)
				{
					// Any error from one browser is published with a description and that browser
					// is skipped; the loop continues.
					NameValueCollection tags = new NameValueCollection();
					tags.Add("Description", "Exception occurred while enumerating browser documents from element.  " +
						"This error usually means one of the documents is being destroyed, so it will be ignored:");
					Diagnostic.PublishException(e, tags);
				}
			}
		}

		/// <summary>
		/// Adds every registered document that is at least Interactive; there is no visibility or
		/// frame check here, and topLevelOnly does not apply.
		/// </summary>
		private void AddDocumentsToList(ICollection<HtmlDocument> list)
		{
			HtmlDocument[] documents;

			lock (this.Documents)
			{
				documents = this.Documents.ToArray();
			}

			foreach (HtmlDocument document in documents)
			{
				try
				{
					// Reading ReadyState can throw for a document that is being torn down; such a
					// document is published and left out.
					if (document.ReadyState >= ReadyState.Interactive)
						list.Add(document);
				}
				catch (Exception e)
				{
					NameValueCollection tags = new NameValueCollection();
					tags.Add("Description", "Exception occurred while enumerating browser documents from element.  " +
						"This error usually means one of the documents is being destroyed, so it will be ignored:");
					Diagnostic.PublishException(e, tags);
				}
			}
		}

		/// <summary>
		/// Browser documents come first, then registered documents, appended without removing
		/// repeats. After Dispose the null check gives back an empty list.
		/// </summary>
		private List<HtmlDocument> GetDocumentsInternal(bool topLevelOnly)
		{
			List<HtmlDocument> documents = new List<HtmlDocument>();

			if (this.mDocuments != null)
			{
				AddBrowserDocumentsToList(documents, topLevelOnly);
				AddDocumentsToList(documents);
			}

			return documents;
		}
	}
}
