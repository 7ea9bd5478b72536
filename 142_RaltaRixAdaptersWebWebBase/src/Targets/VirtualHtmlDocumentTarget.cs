using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Adapters.Windows;
using RaltaRix.Diagnostics;
using RaltaRix.Virtual.Web.Interfaces;
using Torrovio.Remoting;
using Torrovio.Xray;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// A document of the browser: a top-level page or the content of a frame. It is the target of the
    /// WebPage controls and, for X-ray, the application its elements belong to.
    /// </summary>
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlDocumentDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxItem(false)]
    public class VirtualHtmlDocumentTarget : VirtualControl, IWebObject, IHtmlDocumentTarget, IXrayApplication
    {
        private const string CLASS_NAME = nameof(VirtualHtmlDocumentTarget);

        private IVirtualHtmlDocument mDocument;
        private DateTime mCreationDateTime;

        /// <summary>Resolves the parent of an element by application specific logic; one subscriber at most.</summary>
        private event ResolveParentDelegate ResolveParentEvent;

        #region Virtual Properties
        /// <summary>Virtual object class name defined in Virtual.Web.Interfaces.dll</summary>
        public override string VirtualClassName
        {
            get { return "HTMLDocument"; }
        }
        #endregion

        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mDocument = (IVirtualHtmlDocument)GetIVirtualControl(virtualControls);
            mCreationDateTime = DateTime.Now;
            base.Initialize(uri, virtualControls, container);

            VirtualBrowserTarget browser = Browser;
            if (browser != null)
            {
                browser.TargetCreated += OnBrowserTargetCreated;
                browser.TargetDestroyed += OnBrowserTargetDestroyed;
            }
            ApplicationInitialized?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                VirtualBrowserTarget browser = Browser;
                if (browser != null)
                {
                    browser.TargetCreated -= OnBrowserTargetCreated;
                    browser.TargetDestroyed -= OnBrowserTargetDestroyed;
                }
                ApplicationClosed?.Invoke(this, EventArgs.Empty);
            }
            base.Dispose(disposing);
        }

        #region Public Properties
        /// <summary>Gets the native virtual document.</summary>
        [Browsable(false)]
        public IVirtualHtmlDocument NativeDocument
        {
            get { return mDocument; }
        }

        /// <summary>Gets the full url of the document, from the interrogation cache when it holds it.</summary>
        [Description("Gets the full url of the document.")]
        public string Url
        {
            get
            {
                if (DocumentInterrogationProperties != null &&
                    DocumentInterrogationProperties.GetValueForKey(DocumentInterrogationProperties.KEY_URL, out string url, true))
                {
                    return url;
                }
                return mDocument.GetUrl(ref mObjectId);
            }
        }

        /// <summary>Gets the title of the document, from the interrogation cache when it holds it.</summary>
        [Description("Gets the title of the document.")]
        public string Title
        {
            get
            {
                if (DocumentInterrogationProperties != null &&
                    DocumentInterrogationProperties.GetValueForKey(DocumentInterrogationProperties.KEY_TITLE, out string title, true))
                {
                    return title;
                }
                return mDocument.GetTitle(ref mObjectId);
            }
        }

        /// <summary>Gets the HTML source of the document.</summary>
        [Browsable(false)]
        public string Source
        {
            get { return mDocument.GetSource(ref mObjectId); }
        }

        /// <summary>Gets how far the document has loaded, as the page tells it ("complete", "interactive", ...).</summary>
        [Browsable(false)]
        public ReadyState ReadyState
        {
            get
            {
                string state = mDocument.GetReadyState(ref mObjectId);
                return Enum.TryParse(state, true, out ReadyState readyState) ? readyState : ReadyState.Uninitialized;
            }
        }

        /// <summary>Gets or sets the frame element whose content this document is; null for a top-level document.</summary>
        [Browsable(false)]
        public VirtualHtmlFrameElementTarget FrameElementTarget { get; set; }

        /// <summary>Gets the frame element whose content this document is; null for a top-level document.</summary>
        [Browsable(false)]
        public VirtualHtmlFrameElementTarget FrameElement
        {
            get { return FrameElementTarget; }
        }

        /// <summary>Gets the targets of the document's elements of the given tag name ("IMG", "INPUT", ...).</summary>
        public VirtualHtmlElementTargetCollection GetElementsByTagName(string tagName)
        {
            VirtualHtmlElementTargetCollection elements = new VirtualHtmlElementTargetCollection();
            foreach (IVirtualHtmlObject element in mDocument.GetElementsByTagName(ref mObjectId, tagName) ?? new IVirtualHtmlObject[0])
            {
                if (VirtualControlContainer.GetVirtualTargetForVirtualInterface(element, false) is VirtualHtmlElementTarget target)
                {
                    elements.Add(target);
                }
            }
            return elements;
        }

        /// <summary>
        /// Gets the JSON list of the control models of the document's elements (the broker builds it); with
        /// unmatchOnZeroLocationAndSize, the elements at location zero with size zero are left out.
        /// </summary>
        public string GetControlModel(bool unmatchOnZeroLocationAndSize)
        {
            VirtualBrowserTarget browser = Browser;
            if (browser?.VirtualBroker == null)
                throw new InvalidOperationException($"{CLASS_NAME}.GetControlModel: {Uri} is in no browser.");

            string json = browser.VirtualBroker.GetControlModel(ref mObjectId, (ulong)browser.Handle, Url);
            if (!unmatchOnZeroLocationAndSize || string.IsNullOrEmpty(json))
                return json;

            var controls = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Torrovio.RaltaRix.Models.Application.ControlModel>>(json);
            RemoveZeroLocationAndSize(controls);
            return Newtonsoft.Json.JsonConvert.SerializeObject(controls);
        }

        private static void RemoveZeroLocationAndSize(List<Torrovio.RaltaRix.Models.Application.ControlModel> controls)
        {
            controls?.RemoveAll(control => control.Metadata.ContainsKey("BoundingRectangle") &&
                control.GetMetadataValue<System.Drawing.Rectangle>("BoundingRectangle") == System.Drawing.Rectangle.Empty);
            controls?.ForEach(control => RemoveZeroLocationAndSize(control.ChildControls));
        }

        /// <summary>
        /// Gets the target of the document's element of the given uri: the one already made, or one made for it now.
        /// </summary>
        public VirtualHtmlElementTarget GetOrCreateVirtualHtmlElementTarget(IpcUri uri)
        {
            VirtualControlContainerHelper helper = VirtualControlContainer.ContainerHelper;
            if (helper.GetVirtualObject(uri) is VirtualHtmlElementTarget existing)
                return existing;

            object element = RaltaRixIPCProxy.CreateProxyByType(typeof(IVirtualHtmlElement), uri, helper.InvokeManager, true);
            RaltaRix.Virtual.Interfaces.ObjectUri elementUri = new RaltaRix.Virtual.Interfaces.ObjectUri(uri.ObjectId);
            RaltaRix.Virtual.Interfaces.IVirtualBroker broker = Browser?.VirtualBroker;
            string nativeType = broker?.GetNativeType(ref elementUri);
            string nativeVersion = broker?.GetNativeVersion(ref elementUri);
            return helper.CreateTargetFromVirtualInterface(uri, Uri, typeof(VirtualHtmlElementTarget), element, nativeType, nativeVersion) as VirtualHtmlElementTarget;
        }

        /// <summary>
        /// Gets the elements below parentElement (the document's root element when null) that the XPath selector,
        /// relative to it, reaches and for which the XPath condition spliced into the selector holds. The selector
        /// is evaluated on the parent's markup and each element found is then taken from the page by its place.
        /// </summary>
        public VirtualHtmlCollection StructuredDataMatchElement(object parentElement, string selector, string spliceCondition)
        {
            VirtualHtmlElementTarget parent = parentElement as VirtualHtmlElementTarget;
            if (parent == null)
            {
                VirtualHtmlElementTargetCollection roots = GetElementsByTagName("HTML");
                parent = roots.Count > 0 ? roots[0] as VirtualHtmlElementTarget : null;
            }
            if (parent == null || string.IsNullOrWhiteSpace(selector))
                return VirtualHtmlCollection.Empty;

            string xpath = string.IsNullOrWhiteSpace(spliceCondition) ? selector : selector + "[" + spliceCondition + "]";
            HtmlAgilityPack.HtmlDocument markup = new HtmlAgilityPack.HtmlDocument();
            markup.LoadHtml(parent.OuterHtml ?? string.Empty);
            HtmlAgilityPack.HtmlNode root = markup.DocumentNode.Element(parent.TagName?.ToLowerInvariant() ?? string.Empty);
            if (root == null)
                return VirtualHtmlCollection.Empty;

            List<VirtualObject> found = new List<VirtualObject>();
            foreach (HtmlAgilityPack.HtmlNode node in root.SelectNodes(xpath) ?? Enumerable.Empty<HtmlAgilityPack.HtmlNode>())
            {
                // the place of the node below the root: the index among its parent's elements, at each level
                Stack<int> place = new Stack<int>();
                for (HtmlAgilityPack.HtmlNode current = node; current != root && current.ParentNode != null; current = current.ParentNode)
                {
                    place.Push(current.ParentNode.ChildNodes.Where(child => child.NodeType == HtmlAgilityPack.HtmlNodeType.Element).ToList().IndexOf(current));
                }

                VirtualHtmlElementTarget element = parent;
                while (element != null && place.Count > 0)
                {
                    int index = place.Pop();
                    VirtualObject[] children = element.Children.AllItems;
                    element = index >= 0 && index < children.Length ? children[index] as VirtualHtmlElementTarget : null;
                }
                if (element != null && !found.Contains(element))
                    found.Add(element);
            }
            return new VirtualHtmlCollection(found.ToArray());
        }

        /// <summary>Makes the document the document of an element found in it.</summary>
        public void AddElement(VirtualHtmlElementTarget element)
        {
            if (element != null)
                element.Document = this;
        }

        /// <summary>
        /// Waits until the document has completely loaded, at most timeout milliseconds (-1: no limit); false if it
        /// did not in time.
        /// </summary>
        public bool AttemptWaitForIdle(int timeout)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (ReadyState != ReadyState.Complete)
            {
                if (timeout >= 0 && watch.ElapsedMilliseconds >= timeout)
                {
                    Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, this, $"{CLASS_NAME}.AttemptWaitForIdle: {Url} still {ReadyState} after {timeout} ms");
                    return false;
                }
                System.Threading.Thread.Sleep(50);
            }
            return true;
        }

        /// <summary>
        /// Gets the element a recorded Playwright descriptor names: an element of the last tag of the tag hierarchy
        /// ("HTML>BODY>FORM>BUTTON") whose accessible name (aria-label, text, name, id, title, value or placeholder)
        /// is the element name; among several, the one whose ancestors' tags are those of the hierarchy. Null if none.
        /// </summary>
        public VirtualHtmlElementTarget GetElementFromPlaywrightDescriptor(string elementName, string elementTagHierarchy)
        {
            string[] tags = (elementTagHierarchy ?? string.Empty).Split(new[] { '>', '/', ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
            if (tags.Length == 0)
                return null;

            VirtualHtmlElementTarget nameMatch = null;
            foreach (VirtualHtmlElementTarget element in GetElementsByTagName(tags[tags.Length - 1]))
            {
                if (!HasAccessibleName(element, elementName))
                    continue;

                if (HasAncestorTags(element, tags))
                    return element;

                nameMatch = nameMatch ?? element;
            }
            return nameMatch;
        }

        private static bool HasAccessibleName(VirtualHtmlElementTarget element, string elementName)
        {
            string[] names =
            {
                element.GetAttribute("aria-label"), element.InnerText?.Trim(), element.GetAttribute("name"), element.GetAttribute("id"),
                element.GetAttribute("title"), element.GetAttribute("value"), element.GetAttribute("placeholder")
            };
            foreach (string name in names)
            {
                if (!string.IsNullOrEmpty(name) && string.Equals(name, elementName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        // The tags above the element in the hierarchy (nearest last) are the tags of its ancestors, nearest first.
        private static bool HasAncestorTags(VirtualHtmlElementTarget element, string[] tags)
        {
            int index = tags.Length - 2;
            foreach (object ancestor in element.GetAncestry())
            {
                if (index < 0)
                    break;
                if (!(ancestor is VirtualHtmlElementTarget ancestorElement) || !string.Equals(ancestorElement.TagName, tags[index], StringComparison.OrdinalIgnoreCase))
                    return false;
                index--;
            }
            return index < 0;
        }

        /// <summary>Gets the document's properties below the given property path (all when empty), one result each.</summary>
        public System.Collections.Generic.IEnumerable<InspectionResult> InspectProperties(string property, bool includeBlankValues)
        {
            return mDocument.InspectProperties(ref mObjectId, property, includeBlankValues) ?? new InspectionResult[0];
        }

        /// <summary>Gets the time this target was created.</summary>
        [Browsable(false)]
        public DateTime CreationDateTime
        {
            get { return mCreationDateTime; }
        }

        /// <summary>Gets whether this document is the content of a frame (it stands below another document).</summary>
        [Browsable(false)]
        public bool IsFrameContentDocument
        {
            get { return GetParentDocument() != null; }
        }

        /// <summary>Gets whether the browser target decided not to track this document (see <see cref="RejectDocument"/>).</summary>
        [Browsable(false)]
        public bool IsRejected { get; private set; }

        /// <summary>Gets or sets the cached interrogation properties of this document.</summary>
        [Browsable(false)]
        public DocumentInterrogationProperties DocumentInterrogationProperties { get; set; }

        /// <summary>Gets this document.</summary>
        [Browsable(false)]
        public VirtualHtmlDocumentTarget Document
        {
            get { return this; }
        }

        /// <summary>Gets the browser this document is in.</summary>
        [Browsable(false)]
        public VirtualBrowserTarget Browser
        {
            get { return VirtualControlContainer as VirtualBrowserTarget; }
        }

        /// <summary>
        /// Gets the handle of the browser window showing this document (the browser form target above it),
        /// IntPtr.Zero when the document stands under none.
        /// </summary>
        [Browsable(false)]
        public IntPtr WindowHandle
        {
            get
            {
                for (ITarget parent = Parent; parent != null; parent = (parent as VirtualObject)?.Parent)
                {
                    if (parent is VirtualBrowserFormTarget form)
                        return form.GetHandle();
                }
                return IntPtr.Zero;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Gets the top-level document this document stands in: the topmost document above it, or itself
        /// when it is a top-level document.
        /// </summary>
        public VirtualHtmlDocumentTarget GetTopLevelDocument()
        {
            VirtualHtmlDocumentTarget topDocument = this;
            VirtualHtmlDocumentTarget parentDocument = GetParentDocument();
            while (parentDocument != null)
            {
                topDocument = parentDocument;
                parentDocument = parentDocument.GetParentDocument();
            }
            return topDocument;
        }

        /// <summary>
        /// Marks the document as not tracked: the browser target rejected it (domain or frame reasons), so
        /// no control is matched to it.
        /// </summary>
        public void RejectDocument()
        {
            IsRejected = true;
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, this, $"{CLASS_NAME}.{nameof(RejectDocument)}: {Uri} will not be matched");
        }

        /// <summary>Traces what identifies the document: its uri, its url and whether it is a frame's content.</summary>
        public void TraceDocumentDetails()
        {
            Diagnostic.TraceInfo(TraceCategory.WEB, Adapter, this,
                $"{CLASS_NAME}.{nameof(TraceDocumentDetails)}: Uri={Uri}, Url={Url}, FrameContent={IsFrameContentDocument}");
        }

        /// <summary>Drops the cached interrogation properties.</summary>
        public void CleanupInterrogationCache()
        {
            DocumentInterrogationProperties?.Clear();
            DocumentInterrogationProperties = null;
        }

        /// <summary>Gets the target of the document's element of the given id; null when there is none.</summary>
        public VirtualHtmlElementTarget GetElementById(string id)
        {
            IVirtualHtmlObject element = mDocument.GetElementById(ref mObjectId, id);
            return element == null ? null : VirtualControlContainer.GetVirtualTargetForVirtualInterface(element, false) as VirtualHtmlElementTarget;
        }

        /// <summary>Gets the target of the element at the point, the point relative to this document; null when there is none.</summary>
        public VirtualHtmlElementTarget GetElementFromPointParentRelative(System.Drawing.Point point)
        {
            IVirtualHtmlObject element = mDocument.GetElementFromPoint(ref mObjectId, point.X, point.Y);
            return element == null ? null : VirtualControlContainer.GetVirtualTargetForVirtualInterface(element, false) as VirtualHtmlElementTarget;
        }

        /// <summary>Marks the document for X-ray deserialization: the page starts tracking its elements for X-ray.</summary>
        public void StartXrayDeserialization()
        {
            mDocument.StartXrayDeserialization(ref mObjectId);
        }

        /// <summary>
        /// Raises the ResolveParent event so its subscriber can resolve the parent of the given element.
        /// Returns null when there is no subscriber.
        /// </summary>
        public ITarget ResolveParent(IHtmlElementTarget target)
        {
            if (target == null)
                throw new ArgumentNullException("target");

            if (this.ResolveParentEvent != null)
            {
                var resolveParentEventArgs = new ResolveParentEventArgs(target);
                ResolveParentEvent(this, resolveParentEventArgs);
                return resolveParentEventArgs.ParentTarget;
            }

            return null;
        }

        public void SubscribeResolveParent(ResolveParentDelegate resolveParentMethod)
        {
            if (resolveParentMethod == null)
                throw new ArgumentNullException("resolveParentMethod");

            if (this.ResolveParentEvent != null)
                throw new Torrovio.Exceptions.BaseApplicationException("Only one subscriber is permitted for the ResolveParent event");

            ResolveParentEvent += resolveParentMethod;
        }

        /// <summary>
        /// Calls the function of the page's script (the product's script the page holds, "raltarix_..." functions)
        /// with the arguments and returns what it returns: values, or the page's objects as virtual interfaces.
        /// </summary>
        public object InvokeScript(string function, params object[] arguments)
        {
            if (string.IsNullOrEmpty(function))
                throw new ArgumentNullException("function");

            return mDocument.InvokeScript(ref mObjectId, function, arguments ?? new object[0]);
        }

        /// <summary>
        /// Handles a change of the document's elements (elements added or removed, a view of the page loaded again):
        /// the controls below the document's page whose elements were removed are detached, and with elements added the
        /// controls not matched now are matched again against the document's targets. The broker itself destroys the
        /// targets of the removed elements.
        /// </summary>
        public void HandleDocumentChange(HtmlDocumentPendingChangeType changeType, DateTime loadTime)
        {
            Diagnostic.TraceVerbose(TraceCategory.WEB, Adapter, this, $"{CLASS_NAME}.{nameof(HandleDocumentChange)}({changeType}), loadTime={loadTime:hh:mm:ss.fff}");
            IControl control = Control;
            if (IsDisposed || control == null || !control.IsCreated)
                return;

            RematchChildren(control, (changeType & HtmlDocumentPendingChangeType.ElementRemoved) != 0, (changeType & HtmlDocumentPendingChangeType.ElementAdded) != 0);
        }

        private void RematchChildren(IControl control, bool detachRemoved, bool matchUnmatched)
        {
            foreach (IControl child in control.Controls.Cast<IControl>().ToArray())
            {
                // a page of a frame handles the changes of its own document
                if (child is RaltaRix.Adapters.Web.WebBase.Controls.WebPage)
                    continue;

                if (detachRemoved && child.IsCreated && child.Target.IsDisposed)
                    child.Detach();

                if (!child.IsCreated)
                {
                    if (matchUnmatched && control.Target is ITargetProvider provider)
                        MatchingService.MatchControls(new[] { child }, provider);
                }
                else if (child.Controls.Count > 0)
                {
                    RematchChildren(child, detachRemoved, matchUnmatched);
                }
            }
        }
        #endregion

        #region IHtmlDocumentTarget
        string IHtmlDocumentTarget.UrlString
        {
            get { return Url; }
        }

        IHtmlDocumentTarget IHtmlDocumentTarget.TopLevelDocument
        {
            get { return GetTopLevelDocument(); }
        }

        /// <summary>Gets the id of the document: the broker id of its uri.</summary>
        [Browsable(false)]
        public uint DocumentId
        {
            get { return (uint)Uri.BrokerId; }
        }

        /// <summary>A document of the universal web adapter.</summary>
        [Browsable(false)]
        public bool IsUWA
        {
            get { return true; }
        }
        #endregion

        #region IXrayApplication
        /// <summary>A target of this document was created.</summary>
        public event GeneralVirtualTargetEventHandler TargetCreated;

        /// <summary>A target of this document was destroyed.</summary>
        public event GeneralVirtualTargetEventHandler TargetDestroyed;

        public event EventHandler ApplicationInitialized;

        public event EventHandler ApplicationClosed;

        /// <summary>The X-ray events of the browser's broker are not told per document.</summary>
        public event EventHandler<XrayEventArgs> XrayEvent;

        /// <summary>The host of the document's url names the application.</summary>
        [Browsable(false)]
        public string ApplicationName
        {
            get
            {
                string url = Url;
                return System.Uri.TryCreate(url, UriKind.Absolute, out Uri parsed) ? parsed.Host : url;
            }
        }

        [Browsable(false)]
        public bool IsApplicationInitialized
        {
            get { return mDocument != null; }
        }

        [Browsable(false)]
        public bool XrayEventCachingSupported
        {
            get { return false; }
        }

        [Browsable(false)]
        public bool XrayIsChildApplication
        {
            get { return IsFrameContentDocument; }
        }

        public void XrayApplyChangeSet(string serializedChangeSet)
        {
            Browser?.VirtualBroker?.XrayApplyChangeSet(ref mObjectId, serializedChangeSet);
        }

        public string XrayGetStatistics()
        {
            return Browser?.VirtualBroker?.XrayGetStatistics(ref mObjectId);
        }

        public string XrayGetMasterFileName()
        {
            return Browser?.VirtualBroker?.XrayGetMasterFileName(ref mObjectId);
        }

        /// <summary>The documents of the frames of this document.</summary>
        public ICollection<IXrayApplication> XrayGetChildApplications()
        {
            List<IXrayApplication> children = new List<IXrayApplication>();
            VirtualBrowserTarget browser = Browser;
            if (browser != null)
            {
                foreach (ITarget target in browser.VirtualTargets)
                {
                    if (target is VirtualHtmlDocumentTarget document && document.GetParentDocument() == this)
                    {
                        children.Add(document);
                    }
                }
            }
            return children;
        }

        public object XrayGetTarget(IpcUri uri)
        {
            return Browser?.GetVirtualTarget(uri, out _);
        }

        public void XraySaveDatabase()
        {
            Browser?.VirtualBroker?.XraySaveDatabase(ref mObjectId);
        }

        /// <summary>X-ray events of a document are not cached.</summary>
        public List<string[]> GetCachedXrayEvents()
        {
            return new List<string[]>();
        }
        #endregion

        private void OnBrowserTargetCreated(object sender, GeneralVirtualTargetEventArgs args)
        {
            if (IsInThisDocument(args.Target as ITarget))
            {
                TargetCreated?.Invoke(this, args);
            }
        }

        private void OnBrowserTargetDestroyed(object sender, GeneralVirtualTargetEventArgs args)
        {
            if (IsInThisDocument(args.Target as ITarget))
            {
                TargetDestroyed?.Invoke(this, args);
            }
        }

        private bool IsInThisDocument(ITarget target)
        {
            ITarget parent = target?.ParentTarget;
            while (parent != null && !(parent is VirtualHtmlDocumentTarget))
            {
                parent = parent.ParentTarget;
            }
            return parent == this;
        }

        private VirtualHtmlDocumentTarget GetParentDocument()
        {
            ITarget parent = ParentTarget;
            while (parent != null && !(parent is VirtualHtmlDocumentTarget))
            {
                parent = parent.ParentTarget;
            }
            return parent as VirtualHtmlDocumentTarget;
        }
    }
}
