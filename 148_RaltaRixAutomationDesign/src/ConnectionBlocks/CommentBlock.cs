/*
 * A balloon comment anchored to a diagram part that acts as a designer component. Anchor changes,
 * re-anchoring, text edits and resizing are each bracketed by IComponentChangeService
 * changing/changed notifications so the designer can record them. The Site and change services are
 * resolved lazily, and when no Site is present, changes go through without any notification.
 * Serialization and deserialization are handed to the AutomationDocument, which is either stored
 * at construction or found through the designer host's root Automator.
 */
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.Xml;
using Northwoods.Go;
using RaltaRix.Automation.Design.Services;
using RaltaRix.Design;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    [RaltaRix.TypeManagement.ObjectExplorer(false)]
    [ToolboxItem(false)]
    [RequiresUniqueName(false)]
    [SerializeForUndoOnly(true)]
    [DesignTimeVisible(false)]
    public class CommentBlock : GoBalloon, IComponent, ICustomSerialization, ICommentBlock
    {
        /// <summary>
        /// Leaves the label, the theme font and the owning document unset.
        /// </summary>
        public CommentBlock() { }

        bool mResizing;
        IComponentChangeService mCompChangeService;
        IDesignerHost mDesignerHost;
        DesignerTransaction mTransaction;
        AutomationDocument mAutomationDocument;
        ISite mSite;

        public CommentBlock(IAutomationThemeService automationThemeService) : base()
        {
            Shadowed = false;
            Reanchorable = true;
            ExtendedGoText label = new ExtendedGoText();
            label.TextChanging += new CancelTextChangeEventHandler(label_TextChanging);
            label.TextChanged += new System.EventHandler(label_TextChanged);
            label.Multiline = true;
            // The font comes from the theme service using the label's current FontSize, so a null
            // service here throws.
            label.Font = automationThemeService.GetFont(label.FontSize);
            label.Selectable = false;
            Label = label;
        }

        public CommentBlock(AutomationDocument doc, IAutomationThemeService automationThemeService)
            : this(automationThemeService)
        {
            // The stored document is used only by Serialize; blocks made with the one-argument
            // constructor keep it null.
            mAutomationDocument = doc;
        }

        public override GoObject Anchor
        {
            get
            {
                return base.Anchor;
            }
            set
            {
                if (Site == null)
                {
                    base.Anchor = value;
                }
                else
                {
                    // The notification names AnchoredPartId, which is the ID-based view of the
                    // anchor, rather than the Anchor object itself.
                    PropertyDescriptor anchorProp = TypeDescriptor.GetProperties(this)["AnchoredPartId"];
                    ComponentChangeService.OnComponentChanging(this, anchorProp);
                    base.Anchor = value;
                    ComponentChangeService.OnComponentChanged(this, anchorProp, null, null);
                }
            }
        }

        [Browsable(false)]
        public int AnchoredPartId
        {
            get
            {
                // Returns −1 both when there is no anchor and when the anchor is not an
                // identifiable part.
                IGoIdentifiablePart anchor = this.Anchor as IGoIdentifiablePart;
                if (anchor == null)
                    return -1;
                else
                    return anchor.PartID;
            }
            set
            {
                AutomationDocument document = (AutomationDocument)this.Document;
                // This goes through the Anchor setter, so the change is announced; an ID that is
                // not found, or not a GoObject, clears the anchor.
                Anchor = document.FindPartID(value) as GoObject;
            }
        }
        private readonly Color mCommentBlockBorderColor = ColorTranslator.FromHtml("#ffdd33");
        private readonly Color mCommentBodyColor = ColorTranslator.FromHtml("#fff5b3");
        public event System.EventHandler Disposed;

        protected IComponentChangeService ComponentChangeService
        {
            get
            {
                // Once resolved, the service is cached and returned without looking at Site again.
                if (mCompChangeService != null)
                    return mCompChangeService;
                if (Site == null)
                    return null;
                if (mCompChangeService == null)
                    mCompChangeService = Site.GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                return mCompChangeService;
            }
        }

        protected IDesignerHost DesignerHost
        {
            get
            {
                if (mDesignerHost != null)
                    return mDesignerHost;
                if (Site == null)
                    return null;
                if (mDesignerHost == null)
                    mDesignerHost = Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                return mDesignerHost;
            }
        }

        public ISite Site
        {
            get
            {
                return mSite;
            }
            set
            {
                if (mSite != null && value == null && UndoMonitor.UndoInProgress(mSite))
                {
                    // If the site is NULL here and we're undoing, we're being deleted by an undo (which will eventually call site = null first).
                    mSite = null;
                    // If we don't remove here, we're floating; not sure just how to restore the link to where it was. (thanks to anchor automation which was failing under modelbase)
                    Document.Remove(this);
                }
                else
                {
                    // Every other assignment, including clearing the site outside an undo, just
                    // stores the value.
                    mSite = value;
                }
            }

        }

        public void Dispose()
        {
            if (Disposed != null)
            {
                // Raising the Disposed event is the only work done here.
                Disposed(this, System.EventArgs.Empty);
            }
        }

        void label_TextChanged(object sender, System.EventArgs e)
        {
            // Text edits are announced as changes to the Text property; with no site they go
            // through silently.
            if (ComponentChangeService != null)
            {
                PropertyDescriptor textProp = TypeDescriptor.GetProperties(this)["Text"];
                ComponentChangeService.OnComponentChanged(this, textProp, null, null);
            }
        }

        void label_TextChanging(object sender, CancelTextChangeEventArgs e)
        {
            if (ComponentChangeService != null)
            {
                PropertyDescriptor textProp = TypeDescriptor.GetProperties(this)["Text"];
                ComponentChangeService.OnComponentChanging(this, textProp);
            }
        }

        protected override Northwoods.Go.GoObject CreateBackground()
        {
            Pen backgroundPen = new Pen(mCommentBlockBorderColor);  // Custom color for border
            Brush backgroundBrush = new SolidBrush(mCommentBodyColor);  // Custom color for body

            // The background polygon carries the shadow while the balloon itself is unshadowed,
            // and it is not selectable, so clicks go to the balloon.
            return new GoPolygon { Shadowed = true, Selectable = false, Pen = backgroundPen, Brush = backgroundBrush };
        }

        protected override void PickNewAnchor(PointF p, GoView view, GoInputState evttype)
        {
            // Picking a new anchor is announced as a change to UnanchoredOffset.
            PropertyDescriptor offsetProp = TypeDescriptor.GetProperties(this)["UnanchoredOffset"];
            ComponentChangeService.OnComponentChanging(this, offsetProp);
            base.PickNewAnchor(p, view, evttype);
            ComponentChangeService.OnComponentChanged(this, offsetProp, null, null);
        }

        public override void DoResize(GoView view, RectangleF origRect, PointF newPoint,
                                      int whichHandle, GoInputState evttype, SizeF min, SizeF max)
        {
            // The mResizing flag makes sure that only the first Start event of a drag opens the
            // "Reanchor comment" transaction and sends the changing notification.
            if (evttype == GoInputState.Start && !mResizing)
            {
                PropertyDescriptor widthProp = TypeDescriptor.GetProperties(this)["Text"];
                mResizing = true;
                mTransaction = DesignerHost.CreateTransaction("Reanchor comment");
                ComponentChangeService.OnComponentChanging(this, widthProp);
            }
            // The base resize runs on every input state, between the Start and Finish/Cancel
            // bookkeeping.
            base.DoResize(view, origRect, newPoint, whichHandle, evttype, min, max);

            if (evttype == GoInputState.Finish)
            {
                PropertyDescriptor widthProp = TypeDescriptor.GetProperties(this)["Text"];
                ComponentChangeService.OnComponentChanged(this, widthProp, null, null);
                mResizing = false;
                // Commits the transaction that was opened at Start, so the whole drag becomes one
                // designer transaction.
                mTransaction.Commit();
            }
            else if (evttype == GoInputState.Cancel && mResizing)
            {
                PropertyDescriptor widthProp = TypeDescriptor.GetProperties(this)["Text"];
                ComponentChangeService.OnComponentChanged(this, widthProp, null, null);
                mResizing = false;
                // On Cancel, a changed notification is still sent to balance the earlier changing
                // call before the transaction is rolled back.
                mTransaction.Cancel();
            }
        }

        #region Custom Serializer
        public System.Xml.XmlElement Serialize(System.Xml.XmlDocument document, string name, System.IServiceProvider serviceProvider)
        {
            // Depends on the document given to the two-argument constructor.
            return mAutomationDocument.SerializeComment(this, null, document);
        }

        public void Deserialize(System.Xml.XPath.XPathNavigator navigator, System.IServiceProvider serviceProvider)
        {
            IDesignerHost host = serviceProvider.GetService(typeof(IDesignerHost)) as IDesignerHost;
            if (host == null)
                throw new ServiceNotAvailableException(typeof(IDesignerHost));

            // The root component is cast directly to Automator, so any other root type throws
            // InvalidCastException.
            Automator automator = (Automator)host.RootComponent;
            AutomationDocument automationDocument = (AutomationDocument)((Automator)automator).AutomationDocument;
            automationDocument.DeserializeComment(navigator, this);
        }
        #endregion
    }
}
