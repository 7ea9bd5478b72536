/*
 * Designer for components that implement IControl: it supplies a status icon, builds the
 * context-menu verb list and runs control deletion. Initialize casts the component, subscribes to
 * the control's lifecycle events and stores it, and Dispose undoes both. GetImages builds a fixed
 * set of icon variants once, and GetCurrentImage picks an index into that set from the control's
 * created state, key use, clone count and UI connector type. Verbs is rebuilt on each read from
 * the control's state and its target's designer. InvokeDestroyControl walks the component tree,
 * warns about dependent automations, then destroys the control inside a designer transaction.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

using RaltaRix.Adapters.Design.Service;
using RaltaRix.Adapters.Xray;
using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Serialization;
using RaltaRix.Services;
using Torrovio.Exceptions;
using Torrovio.RaltaRix.Applications.Models;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Design.Extensions;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Host services are looked up lazily through the properties below and cached in the matching
    /// fields for the designer's lifetime.
    /// </summary>
    public class ControlDesigner : ComponentDesigner, IDesignComponentImageProvider
    {
        /// <summary>
        /// Shown after any automation warnings in the confirmation box that InvokeDestroyControl
        /// displays.
        /// </summary>
        private const string DELETE_MESSAGE = "Are you sure you want to delete this control and all of its children?";
        private const string DELETE_CAPTION = "Confirm Delete";

        /// <summary>
        /// Ten icon variants built once by GetImages: indexes 0 to 4 are the base states and 5 to 9
        /// are the same five with the connector overlay.
        /// </summary>
        private Image[] mImages;
        /// <summary>
        /// Assigned in Initialize and set back to null in Dispose, so Control returns null outside
        /// that span.
        /// </summary>
        private IControl mControl;
        /// <summary>
        /// Overlay bitmaps, each loaded from an embedded resource the first time its property is
        /// read.
        /// </summary>
        private Image mMatchImage;
        private Image mCloneImage;
        private Image mHasClonesImage;
        private Image mConnecterImage;
        /// <summary>
        /// Service caches, each filled on first use by its property; a null field means the lookup
        /// has not yet succeeded.
        /// </summary>
        private IDesignerHost mDesignerHost;
        private IMatchStateGenerator mMatchStateGenerator;
        private IMatchStatesViewerService mMatchStatesViewer;
        private IQueryEditorWindowService mQueryEditorWindowService;
        private IComponentChangeService mCompChangeService;
        private IAdapterSceenshotService mAdapterScreenshotService;
        private ITargetDesignerContainer mTargetDesignerContainer;
        private System.Windows.Forms.Design.IUIService mUIService;
        private IExtendedUIService mExtendedUIService;
        private IConnectableIndexService mConnectableIndexService;
        private IInterrogationService mInterrogationService;

        /// <summary>
        /// Raised by the Navigate to X-ray Vision verb, with the control itself as the sender.
        /// </summary>
        public event EventHandler NavigateToXrayRequested;

        /// <summary>
        /// Loads the embedded bitmap on first read and then returns the same instance; a GDI+
        /// Bitmap keeps reading from its source stream, so the stream stays attached to it.
        /// </summary>
        protected Image MatchImage
        {
            get
            {
                if (mMatchImage == null)
                {
                    Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RaltaRix.Adapters.Design.Match.bmp");
                    mMatchImage = new Bitmap(stream);
                }
                return mMatchImage;
            }
        }

        /// <summary>
        /// Overlay drawn bottom-right for controls that use keys and are cloneable; same lazy load
        /// as MatchImage.
        /// </summary>
        protected Image CloneImage
        {
            get
            {
                if (mCloneImage == null)
                {
                    Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RaltaRix.Adapters.Design.Clone.bmp");
                    mCloneImage = new Bitmap(stream);
                }
                return mCloneImage;
            }
        }

        /// <summary>
        /// Overlay drawn bottom-right in place of CloneImage once the control has clones.
        /// </summary>
        protected Image HasClonesImage
        {
            get
            {
                if (mHasClonesImage == null)
                {
                    Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RaltaRix.Adapters.Design.CloneFilled.bmp");
                    mHasClonesImage = new Bitmap(stream);
                }
                return mHasClonesImage;
            }
        }

        /// <summary>
        /// Overlay drawn top-right on the second half of the image set.
        /// </summary>
        protected Image ConnecterImage
        {
            get
            {
                if (mConnecterImage == null)
                {
                    Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("RaltaRix.Adapters.Design.Connecter.bmp");
                    mConnecterImage = new Bitmap(stream);
                }
                return mConnecterImage;
            }
        }

        /// <summary>
        /// Returns the control stored by Initialize; subclasses may override to supply a different
        /// view of it.
        /// </summary>
        protected virtual IControl Control
        {
            get { return mControl; }
        }

        /// <summary>
        /// Resolved from the component's site on first use; throws rather than returning null when
        /// the site does not offer it.
        /// </summary>
        protected virtual IConnectableIndexService ConnectableIndexService
        {
            get
            {
                if (mConnectableIndexService == null)
                {
                    mConnectableIndexService = Component.Site.GetService(typeof(IConnectableIndexService)) as IConnectableIndexService;
                    if (mConnectableIndexService == null)
                        throw new BaseApplicationException("Could not retrieve IConnectableIndexingServiceService.");
                }
                return mConnectableIndexService;
            }
        }

        /// <summary>
        /// Uses ComponentDesigner.GetService, which asks the component's site; throws if the
        /// service is not offered.
        /// </summary>
        protected virtual IComponentChangeService ComponentChangeService
        {
            get
            {
                if (mCompChangeService == null)
                {
                    mCompChangeService = GetService(typeof(IComponentChangeService)) as IComponentChangeService;
                    if (mCompChangeService == null)
                        throw new BaseApplicationException("Could not retrieve IComponentChangeService.");
                }
                return mCompChangeService;
            }
        }

        /// <summary>
        /// Unlike the properties that throw, this one returns null when the service is missing and
        /// repeats the lookup on each later read until it succeeds.
        /// </summary>
        protected virtual IMatchStateGenerator MatchStateGenerator
        {
            get
            {
                if (mMatchStateGenerator == null)
                    mMatchStateGenerator = GetService(typeof(IMatchStateGenerator)) as IMatchStateGenerator;
                return mMatchStateGenerator;
            }
        }

        /// <summary>
        /// Same null-returning, retrying lookup as MatchStateGenerator.
        /// </summary>
        protected virtual IMatchStatesViewerService MatchStatesViewer
        {
            get
            {
                if (mMatchStatesViewer == null)
                    mMatchStatesViewer = GetService(typeof(IMatchStatesViewerService)) as IMatchStatesViewerService;
                return mMatchStatesViewer;
            }
        }

        /// <summary>
        /// Same null-returning, retrying lookup; used only by ViewQuery.
        /// </summary>
        protected virtual IQueryEditorWindowService QueryEditorWindowService
        {
            get
            {
                if (mQueryEditorWindowService == null)
                    mQueryEditorWindowService = GetService(typeof(IQueryEditorWindowService)) as IQueryEditorWindowService;
                return mQueryEditorWindowService;
            }
        }

        /// <summary>
        /// Throws BaseApplicationException when the service cannot be resolved, so a screenshot is
        /// not silently dropped.
        /// </summary>
        protected virtual IAdapterSceenshotService AdapterScreenshotService
        {
            get
            {
                if (mAdapterScreenshotService == null)
                {
                    mAdapterScreenshotService = GetService(typeof(IAdapterSceenshotService)) as IAdapterSceenshotService;
                    if (mAdapterScreenshotService == null)
                        throw new BaseApplicationException("Could not retrieve IApplicationScreenshotService.");
                }
                return mAdapterScreenshotService;
            }
        }

        /// <summary>
        /// Resolved from the component's site; Verbs reads it to fetch the target's own designer.
        /// </summary>
        protected virtual ITargetDesignerContainer TargetDesignerContainer
        {
            get
            {
                if (mTargetDesignerContainer == null)
                {
                    mTargetDesignerContainer = Component.Site.GetService(typeof(ITargetDesignerContainer)) as ITargetDesignerContainer;
                    if (mTargetDesignerContainer == null)
                        throw new BaseApplicationException("Could not retrieve ITargetDesignerContainer.");
                }
                return mTargetDesignerContainer;
            }
        }

        /// <summary>
        /// Throws ServiceNotAvailableException when the site has no designer host;
        /// InvokeDestroyControl needs it to open a transaction.
        /// </summary>
        protected virtual IDesignerHost DesignerHost
        {
            get
            {
                if (mDesignerHost == null)
                {
                    mDesignerHost = Component.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (mDesignerHost == null)
                        throw new ServiceNotAvailableException(typeof(IDesignerHost));
                }
                return mDesignerHost;
            }
        }

        /// <summary>
        /// Used for dialogs, messages and error reporting by the verb handlers.
        /// </summary>
        protected virtual System.Windows.Forms.Design.IUIService UIService
        {
            get
            {
                if (mUIService == null)
                {
                    mUIService = Component.Site.GetService(typeof(System.Windows.Forms.Design.IUIService)) as System.Windows.Forms.Design.IUIService;
                    if (mUIService == null)
                        throw new BaseApplicationException("Could not retrieve IUIService.");
                }
                return mUIService;
            }
        }

        /// <summary>
        /// Used by InvokeDestroyControl for the Yes/No confirmation box.
        /// </summary>
        protected virtual IExtendedUIService ExtendedUIService
        {
            get
            {
                if (mExtendedUIService == null)
                {
                    mExtendedUIService = Component.Site.GetService(typeof(IExtendedUIService)) as IExtendedUIService;
                    if (mExtendedUIService == null)
                        throw new BaseApplicationException("Could not retrieve IUIService.");
                }
                return mExtendedUIService;
            }
        }

        /// <summary>
        /// Supplies the text and action of the revert-to-legacy verb.
        /// </summary>
        protected virtual IInterrogationService InterrogationService
        {
            get
            {
                if (mInterrogationService == null)
                {
                    mInterrogationService = Component.Site.GetService(typeof(IInterrogationService)) as IInterrogationService;
                    if (mInterrogationService == null)
                        throw new ServiceNotAvailableException(typeof(IDesignerHost));
                }
                return mInterrogationService;
            }
        }

        /// <summary>
        /// Builds the icon set once and returns the cached array on later calls. Each variant is a
        /// clone of an earlier one with one overlay drawn on it, so later entries build on earlier
        /// ones: 3 and 4 start from 1 and so already carry the match overlay.
        /// </summary>
        public Image[] GetImages()
        {
            if (mImages == null)
            {
                mImages = new Image[10];
                // Base icon read from the small-image attribute on the control's runtime type;
                // Control must be set, so this needs Initialize to have run.
                mImages[0] = ImageHelper.GetSmallImageFromAttribute(Control.GetType());

                // matched
                mImages[1] = (Image)mImages[0].Clone();
                using (Graphics graphics = Graphics.FromImage(mImages[1]))
                {
                    // Bottom-left placement: y = image height minus overlay height; for example, a
                    // 16-pixel icon with an 8-pixel overlay gives the rectangle (0, 8, 8, 8).
                    graphics.DrawImage(MatchImage, new Rectangle(0, mImages[1].Height - MatchImage.Height, MatchImage.Width, MatchImage.Height));
                    graphics.Flush();
                }

                // cloneable
                mImages[2] = (Image)mImages[0].Clone();
                using (Graphics graphics = Graphics.FromImage(mImages[2]))
                {
                    // Bottom-right placement: both x and y are the image size minus the overlay
                    // size.
                    graphics.DrawImage(CloneImage, new Rectangle(mImages[2].Width - CloneImage.Width, mImages[2].Height - CloneImage.Height, CloneImage.Width, CloneImage.Height));
                    graphics.Flush();
                }

                // matched and cloneable
                mImages[3] = (Image)mImages[1].Clone();
                using (Graphics graphics = Graphics.FromImage(mImages[3]))
                {
                    graphics.DrawImage(CloneImage, new Rectangle(mImages[3].Width - CloneImage.Width, mImages[3].Height - CloneImage.Height, CloneImage.Width, CloneImage.Height));
                    graphics.Flush();
                }

                // matched with clones
                mImages[4] = (Image)mImages[1].Clone();
                using (Graphics graphics = Graphics.FromImage(mImages[4]))
                {
                    graphics.DrawImage(HasClonesImage, new Rectangle(mImages[4].Width - HasClonesImage.Width, mImages[4].Height - HasClonesImage.Height, HasClonesImage.Width, HasClonesImage.Height));
                    graphics.Flush();
                }

                // the same five images with the UI connector overlay
                for (int index = 0; index < 5; index++)
                {
                    // Entry 5 + i copies entry i, so adding 5 to a base index selects the same
                    // state with the connector overlay, which is the offset ApplyUIConnectorIndex
                    // returns.
                    mImages[5 + index] = (Image)mImages[index].Clone();
                    using (Graphics graphics = Graphics.FromImage(mImages[5 + index]))
                    {
                        // Top-right placement: x = width minus overlay width, y = 0.
                        graphics.DrawImage(ConnecterImage, new Rectangle(mImages[5 + index].Width - ConnecterImage.Width, 0, ConnecterImage.Width, ConnecterImage.Height));
                        graphics.Flush();
                    }
                }
            }
            return mImages;
        }

        /// <summary>
        /// Maps control state to an index into GetImages: created and keyed-cloneable gives 4 with
        /// clones or 3 without, created otherwise gives 1, not created but keyed gives 2, else 0; 5
        /// is added when a UI connector type is set. For example, a created keyed clone source with
        /// two clones and a connector type returns 4 + 5 = 9.
        /// </summary>
        public int GetCurrentImage()
        {
            if (Control.IsCreated)
            {
                if (Control is IKeyProvider keyProvider && keyProvider.UseKeys && Control is ICloneableControl cloneableControl)
                {
                    ControlList clones = cloneableControl.Clones;
                    // The clone list is read under its SyncRoot so that Count is taken while other
                    // code holding the same lock cannot change the list.
                    lock (clones.SyncRoot)
                    {
                        if (clones.Count > 0)
                            return 4 + ApplyUIConnectorIndex();
                        return 3 + ApplyUIConnectorIndex();
                    }
                }
                return 1 + ApplyUIConnectorIndex();
            }

            // Reached only for controls that are not created; keyed controls get the cloneable
            // icon without the match overlay.
            if (Control is IKeyProvider provider && provider.UseKeys)
                return 2 + ApplyUIConnectorIndex();
            return ApplyUIConnectorIndex();
        }

        /// <summary>
        /// When the component is not an IControl, the error depends on context: inside a
        /// design-mode host whose root is not an IDesignComponent, with a UI service present, the
        /// user sees an error and CheckoutException.Canceled is thrown; in every other case a
        /// BaseApplicationException is thrown. The event subscriptions are made before
        /// base.Initialize runs.
        /// </summary>
        public override void Initialize(IComponent component)
        {
            mControl = component as IControl;
            if (mControl == null)
            {
                if (component != null && component.Site != null && component.Site.DesignMode)
                {
                    IDesignerHost host = component.Site.GetService(typeof(IDesignerHost)) as IDesignerHost;
                    if (host != null && !(host.RootComponent is IDesignComponent))
                    {
                        System.Windows.Forms.Design.IUIService uiService = component.Site.GetService(typeof(System.Windows.Forms.Design.IUIService)) as System.Windows.Forms.Design.IUIService;
                        if (uiService != null)
                        {
                            uiService.ShowError("This component can only be used by an RaltaRix designer.");
                            // CheckoutException.Canceled is the standard designer signal that an
                            // operation was cancelled, so the host can back out the component
                            // addition.
                            throw CheckoutException.Canceled;
                        }
                    }
                }
                throw new BaseApplicationException("Component does implement IControl.");
            }

            // These subscriptions are removed in Dispose; the handlers are virtual and empty here,
            // for subclasses to fill in.
            mControl.Created += OnControlCreated;
            mControl.Destroyed += OnControlDestroyed;
            if (mControl is ICloneableControl cloneableControl)
                cloneableControl.CloneStateChanged += OnCloneStateChanged;

            base.Initialize(component);
        }

        /// <summary>
        /// Unsubscribes from the same events Initialize attached and clears mControl, so the
        /// control no longer holds a reference to this designer.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && mControl != null)
            {
                mControl.Created -= OnControlCreated;
                mControl.Destroyed -= OnControlDestroyed;
                if (mControl is ICloneableControl cloneableControl)
                    cloneableControl.CloneStateChanged -= OnCloneStateChanged;
                mControl = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Rebuilt on every read. Two groups are returned: sortedVerbs (subclass verbs from
        /// AddVerbs, View query and Add Dynamic Members) sorted by CompareVerb, followed by
        /// categorizedVerbs in the order added. Placeholder controls get only the sorted group.
        /// Target, test, X-ray, screenshot and capture verbs need a created control whose adapter
        /// is not stopping and which has a target.
        /// </summary>
        public override DesignerVerbCollection Verbs
        {
            get
            {
                DesignerVerbCollection verbs = new DesignerVerbCollection();
                List<DesignerVerb> sortedVerbs = new List<DesignerVerb>();
                // Subclass hook; what it adds is sorted together with the built-in sorted verbs.
                AddVerbs(sortedVerbs);

                MatchControl matchControl = mControl as MatchControl;
                if (matchControl != null && matchControl.CanExecuteQuery)
                    sortedVerbs.Add(new DesignerVerb("View query", ViewQuery));

                DesignerVerbCollection categorizedVerbs = new DesignerVerbCollection();
                if (!Control.IsPlaceHolder)
                {
                    if (Control.IsCreated && !Control.Adapter.IsStopping && Control.Target != null)
                    {
                        if (Control.Target is IDynamicTarget)
                            sortedVerbs.Add(new ExtendedDesignerVerb("Add Dynamic Members", OnAddDynamicMembers, false, false));

                        IDesigner targetDesigner = TargetDesignerContainer.GetDesigner(Control.Target);
                        if (targetDesigner != null && targetDesigner.Verbs.Count > 0)
                        {
                            foreach (DesignerVerb targetVerb in targetDesigner.Verbs)
                            {
                                // The target designer's verbs are copied across except its Test
                                // Target Methods verb, matched without regard to case.
                                if (!targetVerb.Text.Equals("Test Target Methods", StringComparison.OrdinalIgnoreCase))
                                    categorizedVerbs.Add(targetVerb);
                            }
                        }

                        // Controls that are also ITargetFactory get no Test Control Methods, Get
                        // Screenshot or Capture Match State verbs.
                        if (!(Control is ITargetFactory))
                            categorizedVerbs.Add(new DesignerVerb("Test Control Methods", OnTestControlMethods).WithCategory("Debugging"));

                        matchControl = mControl as MatchControl;
                        // X-ray verbs appear only for match controls with a nonzero TorrovioId.
                        // Their adapter must implement IXrayHost or the cast throws.
                        if (matchControl != null && matchControl.TorrovioId != 0)
                        {
                            if (((IXrayHost)((ControlBase)matchControl).Adapter).EnableXrayVisionTab)
                                categorizedVerbs.Add(new DesignerVerb("Navigate to X-ray Vision", OnNavigateToXray).WithCategory("Xray"));
                            // The revert verb's text comes from the interrogation service, so its
                            // label can change without changing this code.
                            categorizedVerbs.Add(new DesignerVerb(InterrogationService.RevertToLegacyMatchRulesPrompt, OnRevertToLegacyMatchRules).WithCategory("Xray"));
                        }

                        if (!(Control is ITargetFactory))
                        {
                            categorizedVerbs.Add(new DesignerVerb("Get Screenshot", OnGetScreenshot).WithCategory("ScreenShot"));
                            categorizedVerbs.Add(new DesignerVerb("Capture Match State", OnGetMatchState).WithCategory("Match States"));
                        }
                    }

                    // Viewing match states does not depend on the created state or target, so it
                    // is also offered for unmatched ControlBase controls.
                    if (Control is ControlBase && !(Control is ITargetFactory))
                        categorizedVerbs.Add(new ExtendedDesignerVerb("View Match States", OnViewMatchStates).WithCategory("Match States"));
                }

                // Only the first group is sorted; the categorized verbs keep their insertion order
                // and are appended after it.
                sortedVerbs.Sort(CompareVerb);
                verbs.AddRange(sortedVerbs.ToArray());
                verbs.AddRange(categorizedVerbs);
                return verbs;
            }
        }

        /// <summary>
        /// Opens the test-methods dialog modally through the UI service; the using block disposes
        /// the form after it closes.
        /// </summary>
        private void OnTestControlMethods(object sender, EventArgs args)
        {
            if (Control != null)
            {
                using (TestMethodsForm form = new TestMethodsForm((IComponent)Control))
                {
                    UIService.ShowDialog(form);
                }
            }
            else
            {
                Diagnostic.TraceError("ControlDesigner.OnTestControlMethods() - Control is null, will not show test methods form.");
            }
        }

        private void OnGetScreenshot(object sender, EventArgs args)
        {
            if (Control is ControlBase controlBase)
            {
                // The screenshot is requested with false; a null result is only traced at verbose
                // level and nothing is saved.
                Image screenshot = controlBase.GetScreenShot(false);
                if (screenshot == null)
                {
                    Diagnostic.TraceVerbose("ControlDesigner.OnGetScreenshot() - Could not get screenshot.");
                    return;
                }
                // Saved against the control's adapter, so screenshots are grouped by adapter.
                AdapterScreenshotService.SaveScreenshot(Control.Adapter, screenshot);
                return;
            }
            Diagnostic.TraceError("ControlDesigner.OnGetScreenshot() - Control is null.");
        }

        private void ViewQuery(object sender, EventArgs args)
        {
            if (Control is MatchControl matchControl)
                QueryEditorWindowService.ShowQueryEditor(matchControl);
        }

        /// <summary>
        /// Captures a new match state and reports it as a change to the MatchStates property. The
        /// serialized value is read before and after AddMatchState so OnComponentChanged receives
        /// both the old and the new value.
        /// </summary>
        private void OnGetMatchState(object sender, EventArgs args)
        {
            if (Control is ControlBase controlBase)
            {
                string oldMatchStates = controlBase.MatchStates;
                RootMatchState matchState = MatchStateGenerator.GenerateMatchState(controlBase);
                controlBase.AddMatchState(matchState);
                string newMatchStates = controlBase.MatchStates;

                // PropertyDescriptorCollection's string indexer returns null if the component has
                // no MatchStates property, and that null is passed on.
                PropertyDescriptor matchStatesProperty = TypeDescriptor.GetProperties(Control)["MatchStates"];
                ComponentChangeService.OnComponentChanged(Control, matchStatesProperty, oldMatchStates, newMatchStates);
            }
        }

        private void OnViewMatchStates(object sender, EventArgs args)
        {
            if (Control is ControlBase controlBase)
                MatchStatesViewer.ViewMatchStates(controlBase);
        }

        private void OnNavigateToXray(object sender, EventArgs args)
        {
            // The null-conditional invoke skips raising the event when no handler is attached.
            NavigateToXrayRequested?.Invoke(mControl, args);
        }

        private void OnRevertToLegacyMatchRules(object sender, EventArgs args)
        {
            // Cast to IControlBase; the verb that leads here is added only for match controls with
            // a nonzero TorrovioId.
            InterrogationService.RevertToLegacyMatchRules((IControlBase)Control);
        }

        /// <summary>
        /// Sort order for verbs: a null verb or null text sorts before any verb with text, and two
        /// such verbs are equal. Leading '&amp;' mnemonic markers are removed before the
        /// culture-sensitive CompareTo, so "&amp;Add" and "Browse" compare as "Add" and "Browse".
        /// </summary>
        private static int CompareVerb(DesignerVerb x, DesignerVerb y)
        {
            if (x == null || x.Text == null)
            {
                if (y == null || y.Text == null)
                    return 0;
                return -1;
            }
            if (y == null || y.Text == null)
                return 1;

            string xText = x.Text.TrimStart('&');
            string yText = y.Text.TrimStart('&');
            return xText.CompareTo(yText);
        }

        /// <summary>
        /// Base implementation adds nothing.
        /// </summary>
        protected virtual void AddVerbs(IList<DesignerVerb> verbs)
        {
        }

        protected virtual void OnControlCreated(object sender, EventArgs e)
        {
        }

        protected virtual void OnControlDestroyed(object sender, ControlDestroyedEventArgs e)
        {
        }

        protected virtual void OnCloneStateChanged(object sender, CloneStateChangedEventArgs e)
        {
        }

        /// <summary>
        /// Requires a created control with a target; otherwise a message is shown and nothing else
        /// happens. A target that is not an IDynamicTarget gets an error. Exceptions from
        /// InitializeDynamicMembers are published and shown, with a fixed message for
        /// NotImplementedException and the exception details for anything else.
        /// </summary>
        protected virtual void OnAddDynamicMembers(object sender, EventArgs e)
        {
            if (!Control.IsCreated || Control.Target == null)
            {
                UIService.ShowMessage("The control is not currently matched. The control must be matched to add dynamic members.", "Add Dynamic Members");
                return;
            }

            IDynamicTarget dynamicTarget = Control.Target as IDynamicTarget;
            if (dynamicTarget != null)
            {
                try
                {
                    dynamicTarget.InitializeDynamicMembers(Control);
                }
                catch (NotImplementedException ex)
                {
                    Diagnostic.PublishException(ex, (NameValueCollection)null);
                    UIService.ShowError("Dynamic members are not implemented for this object.");
                }
                catch (Exception ex)
                {
                    Diagnostic.PublishException(ex, (NameValueCollection)null);
                    UIService.ShowError(ex, "Error adding dynamic members.");
                }
            }
            else
            {
                UIService.ShowError("The target does not implement IDynamicMembers. Cannot add dynamic members.");
            }
        }

        /// <summary>
        /// Builds the warning text for a delete: collects dependent automation names for every
        /// child identity, sorts them, then lists each distinct name once. At most 15 names are
        /// listed, followed by "..." if more exist. With no dependants it returns an empty string,
        /// so the confirmation box shows only DELETE_MESSAGE.
        /// </summary>
        private string GetAutomationWarnings(IEnumerable<ComponentIdentity> childComponents)
        {
            string warnings = string.Empty;
            ArrayList dependantNames = new ArrayList();
            foreach (ComponentIdentity identity in childComponents)
                dependantNames.AddRange((ICollection)ConnectableIndexService.GetDependantComponentNames(identity));
            dependantNames.Sort();

            string nameList = string.Empty;
            string lastName = string.Empty;
            int count = 0;
            foreach (string name in dependantNames)
            {
                // Duplicates are skipped by comparing each name with the previous one, which works
                // only because the list was sorted; for example, B, A, A sorts to A, A, B and
                // lists A and B.
                if (lastName != name)
                {
                    // The limit is checked before a new distinct name is added, so the 16th
                    // distinct name becomes "..." and the loop stops.
                    if (count >= 15)
                    {
                        nameList = nameList + "..." + Environment.NewLine;
                        break;
                    }
                    nameList = nameList + name + Environment.NewLine;
                    lastName = name;
                    count++;
                }
            }

            if (dependantNames.Count > 0)
                warnings = string.Format("Deleting '{0}' will break the following automation(s):\r\n\r\n{1}\r\n", ((IComponent)mControl).Site.Name, nameList);
            return warnings;
        }

        /// <summary>
        /// Depth-first walk that adds this component's unique id and then the ids of components
        /// reachable through its properties. Hidden properties are skipped. Writable IComponent
        /// properties are followed unless marked to be serialized as references. Content-visible
        /// IList properties are followed into any IComponent items.
        /// </summary>
        private void GetComponentChildren(IComponent component, List<ComponentIdentity> childComponents)
        {
            childComponents.Add(ExtendedProperty.GetUniqueId(component));
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(component))
            {
                if (property.SerializationVisibility == DesignerSerializationVisibility.Hidden)
                    continue;

                if (typeof(IComponent).IsAssignableFrom(property.PropertyType) && !property.IsReadOnly)
                {
                    SerializeAsReferenceAttribute referenceAttribute = property.Attributes[typeof(SerializeAsReferenceAttribute)] as SerializeAsReferenceAttribute;
                    // A missing attribute, or one whose ShouldSerializeAsReference is false,
                    // counts as an owned child and is descended into.
                    if (referenceAttribute == null || !referenceAttribute.ShouldSerializeAsReference)
                    {
                        IComponent child = property.GetValue(component) as IComponent;
                        if (child != null)
                            GetComponentChildren(child, childComponents);
                    }
                }
                else if (property.SerializationVisibility == DesignerSerializationVisibility.Content && typeof(IList).IsAssignableFrom(property.PropertyType))
                {
                    IList list = property.GetValue(component) as IList;
                    if (list != null)
                    {
                        // The items are copied to an array and that copy is iterated, so the
                        // recursion enumerates a snapshot rather than the live list.
                        object[] items = new object[list.Count];
                        list.CopyTo(items, 0);
                        foreach (object item in items)
                        {
                            if (item is IComponent childComponent)
                                GetComponentChildren(childComponent, childComponents);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns 5 when the control has a non-blank UIConnectorType and 0 otherwise, matching the
        /// second half of the image set. It throws for controls that are not ControlBase, so
        /// GetCurrentImage throws for them too.
        /// </summary>
        private int ApplyUIConnectorIndex()
        {
            ControlBase controlBase = Control as ControlBase;
            if (controlBase == null)
                throw new ApplicationException("Control is not of type ControlBase");

            if (string.IsNullOrWhiteSpace(controlBase.UIConnectorType))
                return 0;
            return 5;
        }

        /// <summary>
        /// Asks for confirmation, then destroys the control inside a designer transaction. Returns
        /// true after Yes once the control is destroyed, and false after No or a failed delete.
        /// </summary>
        public virtual bool InvokeDestroyControl()
        {
            // The whole tree is collected before the prompt so the same identities feed both the
            // warning text and SuppressDependencyCheck.
            List<ComponentIdentity> childComponents = new List<ComponentIdentity>();
            GetComponentChildren(Component, childComponents);

            // ExtendedUIService is called through the standard IUIService interface to get the
            // Yes/No ShowMessage overload.
            if (((System.Windows.Forms.Design.IUIService)ExtendedUIService).ShowMessage(GetAutomationWarnings(childComponents) + DELETE_MESSAGE, DELETE_CAPTION, MessageBoxButtons.YesNo) == DialogResult.Yes)
            {
                DesignerTransaction transaction = null;
                try
                {
                    // Opening the transaction first groups the dependency suppression and the
                    // destroy into one undoable "Delete <name>" unit.
                    transaction = DesignerHost.CreateTransaction("Delete " + Control.Name);
                    // Dependency checking is suppressed for every collected identity before the
                    // destroy, covering the whole subtree the warning described.
                    ConnectableIndexService.SuppressDependencyCheck(childComponents);
                    ControlDesignerHelper.DestroyControl(Control);
                    transaction.Commit();
                }
                catch (Exception ex)
                {
                    // The transaction is null if CreateTransaction itself threw; otherwise Cancel
                    // rolls back what was done inside it.
                    if (transaction != null)
                        transaction.Cancel();
                    Diagnostic.PublishException(ex, (NameValueCollection)null);
                    UIService.ShowError(ex, "Error deleting control.");
                    return false;
                }
                return true;
            }
            return false;
        }
    }
}
