using System.ComponentModel;
using RaltaRix.Adapters.Virtual.VirtualTargets;

namespace RaltaRix.Adapters.Web.WebBase.Targets
{
    /// <summary>
    /// An element of a document of the browser; the specific element targets derive from it.
    /// </summary>
    [Designer("RaltaRix.Adapters.Web.WebBase.Design.VirtualHtmlElementDesigner,RaltaRix.Adapters.Web.WebBase.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxItem(false)]
    public class VirtualHtmlElementTarget : VirtualControl, IWebObject
    {
        private VirtualHtmlDocumentTarget mDocument;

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
