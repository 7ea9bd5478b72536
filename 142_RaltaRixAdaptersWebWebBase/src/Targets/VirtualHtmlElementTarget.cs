using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Virtual.VirtualTargets;
using RaltaRix.Adapters.Web.WebBase.IHtmlTargets;
using RaltaRix.Virtual.Web.Interfaces;
using Torrovio.Remoting;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// An element of a document of the browser; the specific element targets derive from it.
    /// </summary>
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxItem(false)]
    public class VirtualHtmlElementTarget : VirtualControl, IWebObject, IHtmlElementTarget
    {
        private VirtualHtmlDocumentTarget mDocument;

        private IVirtualHtmlElement mIHTMLElement;

        /// <summary>Keeps the element interface of the page's element among the virtual interfaces.</summary>
        public override void Initialize(IpcUri uri, object[] virtualControls, IVirtualControlContainer container)
        {
            mIHTMLElement = virtualControls.OfType<IVirtualHtmlElement>().FirstOrDefault();
            base.Initialize(uri, virtualControls, container);
        }

        /// <summary>Gets the element of the page this target stands for.</summary>
        [Browsable(false)]
        public IVirtualHtmlElement NativeElement
        {
            get
            {
                if (IsDisposed) throw new ObjectDisposedException(GetType().Name);
                return mIHTMLElement;
            }
        }

        /// <summary>Gets the tag name of the element, in capitals as the page gives it.</summary>
        [Browsable(false)]
        public string TagName
        {
            get { return NativeElement.GetTagName(ref mObjectId); }
        }

        /// <summary>Gets the position of the element among the elements of its document.</summary>
        [Browsable(false)]
        public virtual int Index
        {
            get { return NativeElement.GetIndex(ref mObjectId); }
        }

        public virtual string InnerText
        {
            get { return NativeElement.GetInnerText(ref mObjectId); }
            set { NativeElement.SetInnerText(ref mObjectId, value); }
        }

        public virtual string InnerHtml
        {
            get { return NativeElement.GetInnerHtml(ref mObjectId); }
            set { NativeElement.SetInnerHtml(ref mObjectId, value); }
        }

        public virtual string OuterHtml
        {
            get { return NativeElement.GetOuterHtml(ref mObjectId); }
            set { NativeElement.SetOuterHtml(ref mObjectId, value); }
        }

        /// <summary>Gets whether the element holds other elements that are matched as its children.</summary>
        [Browsable(false)]
        public virtual bool IsContainer
        {
            get { return false; }
        }

        /// <summary>Gets the table the element's structured data (rows and columns) belong to: the nearest table above it, or itself.</summary>
        [Browsable(false)]
        public VirtualHtmlElementTarget StructuredDataParent
        {
            get
            {
                VirtualHtmlElementTarget element = this;
                while (element != null && !string.Equals(element.TagName, "TABLE", StringComparison.OrdinalIgnoreCase))
                {
                    element = element.ParentElement ?? element.ParentTarget as VirtualHtmlElementTarget;
                }
                return element;
            }
        }

        [Browsable(false)]
        public VirtualHtmlCollection All
        {
            get { return new VirtualHtmlCollection(NativeElement.GetAll(ref mObjectId), Browser, false); }
        }

        [Browsable(false)]
        public VirtualHtmlCollection Children
        {
            get { return new VirtualHtmlCollection(NativeElement.GetChildren(ref mObjectId), Browser, false); }
        }

        /// <summary>Gets the location of the element in the browser's form.</summary>
        [Browsable(false)]
        public Point FormLocation
        {
            get
            {
                int[] location = NativeElement.GetFormLocation(ref mObjectId);
                return location == null || location.Length < 2 ? Point.Empty : new Point(location[0], location[1]);
            }
        }

        /// <summary>Brings the browser tab of the element's document to the front.</summary>
        public void ActivateTab()
        {
            NativeElement.ActivateTab(ref mObjectId);
        }

        public string GetAttribute(string attributeName)
        {
            return NativeElement.GetAttribute(ref mObjectId, attributeName);
        }

        public void SetAttribute(string attributeName, string value)
        {
            NativeElement.SetAttribute(ref mObjectId, attributeName, value);
        }

        /// <summary>
        /// Makes a control name from the element's id, else its name attribute, else its tag: letters and
        /// digits only, starting with a letter; empty when none gives one.
        /// </summary>
        public string GenerateControlName()
        {
            string source = GetAttribute("id");
            if (string.IsNullOrEmpty(source)) source = GetAttribute("name");
            if (string.IsNullOrEmpty(source)) source = TagName;
            StringBuilder name = new StringBuilder();
            foreach (char c in source ?? string.Empty)
            {
                if (char.IsLetterOrDigit(c) && (name.Length > 0 || char.IsLetter(c)))
                {
                    name.Append(c);
                }
            }
            return name.ToString();
        }

        /// <summary>Makes a DOM event of the class and type in the element's page; returns the event object's info as JSON.</summary>
        protected string CreateEvent(string eventClass, string eventType, string eventInit)
        {
            return NativeElement.CreateEvent(ref mObjectId, eventClass, eventType, eventInit);
        }

        /// <summary>
        /// Gets the XPath selector of the element: relative to the table its structured data belongs to
        /// (<see cref="StructuredDataParent"/>) when it is in one, else from the document.
        /// </summary>
        [Browsable(false)]
        public string XpathSelector
        {
            get
            {
                VirtualHtmlElementTarget table = StructuredDataParent;
                return GetXpathSelector(table == null || table == this ? null : table.NativeElement);
            }
        }

        public string GetXpathSelector(IVirtualHtmlElement relativeParent)
        {
            return NativeElement.GetXpathSelector(ref mObjectId, relativeParent);
        }

        public string ExtractTabularData(string rowQuery, string[] columns, string[] selectors, string[] queries)
        {
            return NativeElement.ExtractTabularData(ref mObjectId, rowQuery, columns, selectors, queries);
        }

        public virtual void RemoveFocus()
        {
            NativeElement.Blur(ref mObjectId);
        }

        public void RaiseEvent(HtmlEvent htmlEvent)
        {
            NativeElement.FireEvent(ref mObjectId, htmlEvent.ToString());
        }

        public void RaiseEvent(HtmlEvent2[] htmlEvent)
        {
            foreach (HtmlEvent2 item in htmlEvent ?? new HtmlEvent2[0])
            {
                NativeElement.FireEvent(ref mObjectId, item.ToString());
            }
        }

        public void ScrollIntoView(bool alignWithTop)
        {
            NativeElement.ScrollIntoView(ref mObjectId, alignWithTop);
        }

        /// <summary>Sets a property of the page's element (not an attribute) by its name.</summary>
        public void SetPropertyDescriptor(string propertyName, string propertyValue)
        {
            NativeElement.SetProperty(ref mObjectId, propertyName, propertyValue);
        }

        public void PerformClick2() { Click2("left", false, 0, 0, null); }
        public void PerformClick2(int x, int y) { Click2("left", true, x, y, null); }
        public void PerformClick2(SimulateKey[] simulateKeys) { Click2("left", false, 0, 0, simulateKeys); }
        public void PerformClick2(int x, int y, SimulateKey[] simulateKeys) { Click2("left", true, x, y, simulateKeys); }
        public void PerformDoubleClick2() { Click2("double", false, 0, 0, null); }
        public void PerformDoubleClick2(int x, int y) { Click2("double", true, x, y, null); }
        public void PerformDoubleClick2(SimulateKey[] simulateKeys) { Click2("double", false, 0, 0, simulateKeys); }
        public void PerformDoubleClick2(int x, int y, SimulateKey[] simulateKeys) { Click2("double", true, x, y, simulateKeys); }
        public void PerformRightClick2() { Click2("right", false, 0, 0, null); }
        public void PerformRightClick2(int x, int y) { Click2("right", true, x, y, null); }
        public void PerformRightClick2(SimulateKey[] simulateKeys) { Click2("right", false, 0, 0, simulateKeys); }
        public void PerformRightClick2(int x, int y, SimulateKey[] simulateKeys) { Click2("right", true, x, y, simulateKeys); }

        private void Click2(string button, bool atPoint, int x, int y, SimulateKey[] simulateKeys)
        {
            int[] keys = simulateKeys?.Select(key => (int)key).ToArray() ?? new int[0];
            NativeElement.Click2(ref mObjectId, button, atPoint, x, y, keys);
        }

        /// <summary>Gets the elements above this one, the nearest first.</summary>
        public VirtualHtmlCollection GetAncestry()
        {
            return new VirtualHtmlCollection(NativeElement.GetAncestry(ref mObjectId), VirtualControlContainer);
        }

        /// <summary>Occurs when the element gets the focus.</summary>
        public event EventHandler FocusIn
        {
            add { GotFocus += value; }
            remove { GotFocus -= value; }
        }

        /// <summary>Occurs when the element loses the focus.</summary>
        public event EventHandler FocusOut
        {
            add { LostFocus += value; }
            remove { LostFocus -= value; }
        }

        /// <summary>Gets the form the element is in, or null.</summary>
        protected IHtmlFormElementTarget GetFormElement()
        {
            IVirtualHtmlElement form = NativeElement.GetForm(ref mObjectId);
            return form == null ? null : VirtualControlContainer.GetVirtualTargetForVirtualInterface(form, false) as IHtmlFormElementTarget;
        }

        /// <summary>
        /// Sets a property of the page's element as a user's input does: the events before (comma-separated,
        /// as HtmlEvent2List writes them) fire first, then the property is set, then the events after fire.
        /// </summary>
        public void SetStringPropertyWithEvents(string propertyName, string value, string eventsBefore, string eventsAfter)
        {
            RaiseEvent(HtmlEvent2List.CreateFromString(eventsBefore).ToArray());
            SetPropertyDescriptor(propertyName, value);
            RaiseEvent(HtmlEvent2List.CreateFromString(eventsAfter).ToArray());
        }

        /// <summary>Sets a boolean property of the page's element with events, as <see cref="SetStringPropertyWithEvents"/> does.</summary>
        public void SetBooleanPropertyWithEvents(string propertyName, bool value, string eventsBefore, string eventsAfter)
        {
            SetStringPropertyWithEvents(propertyName, value ? "true" : "false", eventsBefore, eventsAfter);
        }

        /// <summary>Gets the element's attributes, one result each; blank values only when asked.</summary>
        public System.Collections.Generic.IEnumerable<InspectionResult> InspectAttributes(bool includeBlankValues)
        {
            return NativeElement.InspectAttributes(ref mObjectId, includeBlankValues) ?? new InspectionResult[0];
        }

        /// <summary>Gets the element's properties below the given property path (all when empty), one result each.</summary>
        public System.Collections.Generic.IEnumerable<InspectionResult> InspectProperties(string property, bool includeBlankValues)
        {
            return NativeElement.InspectProperties(ref mObjectId, property, includeBlankValues) ?? new InspectionResult[0];
        }

        ICommonWebTarget ICommonWebTarget.ParentElement
        {
            get { return ParentElement; }
        }

        public bool GetId(out string id)
        {
            id = GetAttribute("id");
            return !string.IsNullOrEmpty(id);
        }

        public bool GetClass(out string className)
        {
            className = GetAttribute("class");
            return !string.IsNullOrEmpty(className);
        }

        public bool GetAttributeValue(string attribName, out string attribValue)
        {
            attribValue = GetAttribute(attribName);
            return attribValue != null;
        }

        /// <summary>Virtual object class name defined in Virtual.Web.Interfaces.dll</summary>
        public override string VirtualClassName
        {
            get { return "HTMLElement"; }
        }

        /// <summary>Gets or sets the cached interrogation properties of this element.</summary>
        [Browsable(false)]
        public ElementInterrogationProperties ElementInterrogationProperties { get; set; }

        /// <summary>Gets or sets the element this element stands in, as the interrogation of a collection found it.</summary>
        [Browsable(false)]
        public VirtualHtmlElementTarget ParentElement { get; set; }

        /// <summary>
        /// Gets or sets the document the element is in; unless set, the nearest document above it.
        /// </summary>
        [Browsable(false)]
        public VirtualHtmlDocumentTarget Document
        {
            get
            {
                if (mDocument == null)
                {
                    ITarget parent = ParentTarget;
                    while (parent != null && !(parent is VirtualHtmlDocumentTarget))
                    {
                        parent = parent.ParentTarget;
                    }
                    mDocument = parent as VirtualHtmlDocumentTarget;
                }
                return mDocument;
            }
            set { mDocument = value; }
        }

        /// <summary>Gets the browser the element is in.</summary>
        [Browsable(false)]
        public VirtualBrowserTarget Browser
        {
            get { return VirtualControlContainer as VirtualBrowserTarget; }
        }

        /// <summary>Drops the cached interrogation properties.</summary>
        public void CleanupInterrogationCache()
        {
            ElementInterrogationProperties?.Clear();
            ElementInterrogationProperties = null;
        }
    }
}
