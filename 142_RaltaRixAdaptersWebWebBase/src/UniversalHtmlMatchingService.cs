using System;
using System.Collections.Generic;
using System.Linq;
using RaltaRix.Adapters.Web.WebBase.Controls;
using RaltaRix.Adapters.Web.WebBase.Controls.Dialogs;
using RaltaRix.Adapters.Web.WebBase.Targets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web.WebBase
{
    /// <summary>
    /// Keeps the documents of the browser that the browser target accepted and matches them to the WebPage
    /// controls of the adapter.
    /// </summary>
    public class UniversalHtmlMatchingService : IUniversalHtmlMatchingService
    {
        private const string ClassName = nameof(UniversalHtmlMatchingService);

        private readonly IAdapter mAdapter;
        private readonly List<VirtualHtmlDocumentTarget> mDocuments = new List<VirtualHtmlDocumentTarget>();
        private IMatchingService mMatchingService;
        private VirtualBrowserTarget mVirtualBrowser;

        public UniversalHtmlMatchingService(IAdapter adapter)
        {
            mAdapter = adapter ?? throw new ArgumentNullException(nameof(adapter));
        }

        public event Action TopLevelDocumentDestroyed;

        public event Action VirtualBrowserCreated;

        public VirtualBrowserTarget VirtualBrowser
        {
            get { return mVirtualBrowser; }
            set
            {
                bool created = value != null && value != mVirtualBrowser;
                mVirtualBrowser = value;
                if (created)
                {
                    VirtualBrowserCreated?.Invoke();
                }
            }
        }

        public void RegisterDocument(VirtualHtmlDocumentTarget document)
        {
            if (document == null)
                return;

            bool addedDocument;
            lock (mDocuments)
            {
                addedDocument = !mDocuments.Contains(document);
                if (addedDocument)
                {
                    mDocuments.Add(document);
                }
            }

            if (addedDocument)
            {
                document.Disposed += OnDocumentDisposed;
                MatchDocument(document);
            }
        }

        /// <summary>
        /// Matches the document to the WebPage controls of the adapter: any of them for a top-level document,
        /// the global ones only for the content of a frame. A rejected document is matched to none.
        /// </summary>
        public void MatchDocument(VirtualHtmlDocumentTarget document)
        {
            if (document == null || document.IsRejected || document.IsAttached)
                return;

            bool frameContent = document.IsFrameContentDocument;
            IControl[] pages = mAdapter.Controls.OfType<WebPage>()
                .Where(page => page.IsGlobal || !frameContent)
                .Cast<IControl>()
                .ToArray();
            MatchTarget(document, pages);
        }

        public IList<VirtualHtmlDocumentTarget> AllDocuments
        {
            get { return GetDocuments(false); }
        }

        public IList<VirtualHtmlDocumentTarget> TopLevelDocuments
        {
            get { return GetDocuments(true); }
        }

        public VirtualHtmlDocumentTarget GetTopLevelDocument(int documentBrokerId)
        {
            return GetDocuments(true).FirstOrDefault(document => document.Uri.BrokerId == (ulong)documentBrokerId);
        }

        public VirtualHtmlDocumentTarget GetDocumentFromBrokerId(ulong documentBrokerId)
        {
            return GetDocuments(false).FirstOrDefault(document => document.Uri.BrokerId == documentBrokerId);
        }

        /// <summary>
        /// The documents created no earlier than tolerance seconds before the timestamp.
        /// </summary>
        public IList<VirtualHtmlDocumentTarget> GetDocumentsCreatedSince(DateTime timestamp, double tolerance, bool toplevelOnly = false)
        {
            DateTime since = timestamp.AddSeconds(-tolerance);
            return GetDocuments(toplevelOnly).Where(document => document.CreationDateTime >= since).ToList();
        }

        public IList<IHtmlDocumentTarget> GetHtmlDocuments(bool topLevelOnly)
        {
            return GetDocuments(topLevelOnly).Cast<IHtmlDocumentTarget>().ToList();
        }

        public void MatchTarget(ITarget target, IControl[] controls)
        {
            if (target is VirtualHtmlDocumentTarget document && document.IsRejected)
                return;

            IMatchingService matchingService = MatchingService;
            if (matchingService == null)
            {
                Diagnostic.TraceError(TraceCategory.WEB, mAdapter, null, $"{ClassName}.{nameof(MatchTarget)}: No IMatchingService, {target} is not matched");
                return;
            }
            matchingService.MatchTarget(target, controls);
        }

        /// <summary>
        /// The adapter's control under which the controls of the browser's dialogs stand.
        /// </summary>
        public IControl DialogParentControl
        {
            get { return mAdapter.Controls.OfType<DialogParent>().FirstOrDefault(); }
        }

        private IMatchingService MatchingService
        {
            get
            {
                if (mMatchingService == null)
                {
                    mMatchingService = mAdapter.Site?.GetService(typeof(IMatchingService)) as IMatchingService;
                }
                return mMatchingService;
            }
        }

        private List<VirtualHtmlDocumentTarget> GetDocuments(bool topLevelOnly)
        {
            lock (mDocuments)
            {
                return mDocuments.Where(document => !topLevelOnly || !document.IsFrameContentDocument).ToList();
            }
        }

        private void OnDocumentDisposed(object sender, EventArgs args)
        {
            if (sender is VirtualHtmlDocumentTarget document)
            {
                document.Disposed -= OnDocumentDisposed;
                bool removed;
                lock (mDocuments)
                {
                    removed = mDocuments.Remove(document);
                }

                if (removed && !document.IsFrameContentDocument)
                {
                    TopLevelDocumentDestroyed?.Invoke();
                }
            }
        }
    }
}
