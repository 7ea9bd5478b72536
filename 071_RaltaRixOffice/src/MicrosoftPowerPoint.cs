/*
 * Wraps one Microsoft PowerPoint COM application and one presentation as a designable component.
 * Assigning the Presentation path on an initialized component drives everything:
 * CreateOfficeInstance either starts its own application and opens or creates that file, or binds
 * to the file by moniker, and ReleaseOfficeInstance closes the presentation and may quit the
 * application. The fields mPowerPoint and PowerPointPresentation are the state every other method
 * shares. Most operations check mPowerPoint first, then the presentation or its Slides collection,
 * and return false with a message instead of throwing. PowerPoint application events are re-raised
 * as plain .NET events whose only payload is EventArgs.Empty.
 */
using System;
using System.IO;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Windows.Forms;
using RaltaRix.Diagnostics;
using RaltaRix.Reflection;
using RaltaRix.Configuration;
using RaltaRix.ComponentModel;
using RaltaRix.Design;
using RaltaRix.TypeManagement;
using PP = Microsoft.Office.Interop.PowerPoint;
using Excel = Microsoft.Office.Interop.Excel;
using Word = Microsoft.Office.Interop.Word;


namespace RaltaRix.Office
{
    using Office = Microsoft.Office.Core;

    /// <include file='XmlDoc/OfficeXML.xml' path='//Type[@Name="MicrosoftPowerPoint"]/*'/>	
    [Description("Provides access to Microsoft PowerPoint via COM PIA.")]
    [ToolboxBitmapAttribute(typeof(RaltaRix.Office.MicrosoftPowerPoint), "MicrosoftPowerPoint.ico")]
    public partial class MicrosoftPowerPoint : MicrosoftOfficeBase
    {
        /// <summary>
        /// Backing value for Presentation. It starts as ExpandableFilePath.Empty, and the setter
        /// turns null into Empty, so the code below reads FilePath and IsEmpty without a null
        /// check.
        /// </summary>
        ExpandableFilePath mPresentationFileName = ExpandableFilePath.Empty;
        /// <summary>
        /// Application this connector created or bound to. Null means no instance, and
        /// CreateOfficeInstance and ReleaseOfficeInstance both use that as their guard. It differs
        /// from PowerPointApplication, which is read through the presentation and becomes null once
        /// that presentation is closed, even while this field still holds the application.
        /// </summary>
        PP._Application mPowerPoint;
        PP.EApplication_Event mPowerPointEvents;
        /// <summary>
        /// Decides whether ReleaseOfficeInstance may call Quit. It is set only when this connector
        /// constructed the application, or made a hidden bound application visible. It is cleared
        /// on every release.
        /// </summary>
        bool mClosePowerPoint = false;
        /// <summary>
        /// Read-only flag handed to Presentations.Open. Only the Open overloads change it, and it
        /// has effect only when CreateOfficeInstance opens an existing file under the New instance
        /// behavior.
        /// </summary>
        bool mPresentationReadOnly = false;
        /// <summary>
        /// Requested window visibility. It is kept while no instance exists so that
        /// CreateOfficeInstance can apply it once the application is up, and the Visible setter
        /// applies it immediately otherwise.
        /// </summary>
        bool mVisible = true;

        /// <summary>
        /// Read through the connector's presentation rather than from mPowerPoint. It therefore
        /// returns null whenever no presentation is held, including after the before-close handler
        /// dropped it, even if the application process is still running.
        /// </summary>
        [Browsable(false)]
        [Description("Microsoft PowerPoint COM instance.")]
        [MemberVisibility(MemberVisibilityLevel.Debugger)]
        public PP._Application PowerPointApplication
        {
            get { return this.PowerPointPresentation?.Application; }
        }

        /// <summary>
        /// Assigned by CreateOfficeInstance and cleared by ReleaseOfficeInstance. It is also
        /// cleared by the before-close handler when PowerPoint closes a presentation whose full
        /// name matches this one.
        /// </summary>
        [Browsable(false)]
        [Description("Microsoft PowerPoint presentation COM instance.")]
        [MemberVisibility(MemberVisibilityLevel.Debugger)]
        public PP._Presentation PowerPointPresentation { get; private set; }

        /// <summary>
        /// The presentation that currently has focus in the application. This may be a different
        /// file from PowerPointPresentation when the user or another client has several
        /// presentations open.
        /// </summary>
        [Browsable(false)]
        [Description("Active presentation in the PowerPoint application.")]
        [MemberVisibility(MemberVisibilityLevel.Debugger)]
        public PP._Presentation PowerPointApplicationActivePresentation
        {
            get { return this.PowerPointApplication?.ActivePresentation; }
        }

        /// <summary>
        /// Every presentation open in the same application, not only the connector's.
        /// ReleaseOfficeInstance reads the same collection through mPowerPoint to decide whether
        /// quitting is allowed.
        /// </summary>
        [Browsable(false)]
        [Description("Presentations collection in the PowerPoint application.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public PP.Presentations PowerPointApplicationPresentations
        {
            get { return this.PowerPointApplication?.Presentations; }
        }

        /// <summary>
        /// Slides of the active presentation. SlideCount counts these, while the slide methods
        /// further down validate against PowerPointPresentationSlides, so the two counts can
        /// disagree when another presentation has focus.
        /// </summary>
        [Browsable(false)]
        [Description("Slides collection in the PowerPoint application.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public PP.Slides PowerPointApplicationSlides
        {
            get { return this.PowerPointApplicationActivePresentation?.Slides; }
        }

        /// <summary>
        /// Maps the three-valued PpAlertLevel onto a bool. Any level other than ppAlertsNone reads
        /// as true, and writing true stores ppAlertsAll. With no application reachable, the setter
        /// drops the value and the getter reports false rather than the documented default of true.
        /// </summary>
        [Browsable(false)]
        [Category("Behavior")]
        [Description("For the PowerPoint application, set this property to False if you don't want to view prompts and alert messages while a program is running; any time a message requires a response, Microsoft PowerPoint chooses the default response. If you set this property to False, Microsoft PowerPoint sets this property to True when the code is finished, unless you are running cross process code. When using the SaveAs method for workbooks to overwrite an existing file, the 'Overwrite' alert has a default of 'No', while the 'Yes' response is selected by PowerPoint when the DisplayAlerts property is set to False. The default value is True.")]
        [MemberVisibility(MemberVisibilityLevel.Debugger)]
        public bool DisplayAlerts
        {
            get
            {
                if (this.PowerPointApplication == null)
                    return false;

                return this.PowerPointApplication.DisplayAlerts != PP.PpAlertLevel.ppAlertsNone;
            }
            set
            {
                if (this.PowerPointApplication == null)
                    return;

                this.PowerPointApplication.DisplayAlerts = value ? PP.PpAlertLevel.ppAlertsAll : PP.PpAlertLevel.ppAlertsNone;
            }
        }

        /// <summary>
        /// The four window geometry properties pass straight through to the application. With no
        /// application reachable, reads return 0 and writes are dropped silently, so a position set
        /// before CreateOfficeInstance runs is not remembered or applied later.
        /// </summary>
        [Browsable(false)]
        [Description("Left position of the PowerPoint application window.")]
        [MemberVisibility(MemberVisibilityLevel.Debugger)]
        public float PowerPointWindowLeft
        {
            get
            {
                if (this.PowerPointApplication == null)
                    return 0;

                return this.PowerPointApplication.Left;
            }
            set
            {
                if (this.PowerPointApplication == null)
                    return;

                this.PowerPointApplication.Left = value;
            }
        }

        [Browsable(false)]
        [Description("Top position of the PowerPoint applicatione window.")]
        [MemberVisibility(MemberVisibilityLevel.Debugger)]
        public float PowerPointWindowTop
        {
            get
            {
                if (this.PowerPointApplication == null)
                    return 0;

                return this.PowerPointApplication.Top;
            }
            set
            {
                if (this.PowerPointApplication == null)
                    return;

                this.PowerPointApplication.Top = value;
            }
        }

        [Browsable(false)]
        [Description("Height of the PowerPoint application window.")]
        [MemberVisibility(MemberVisibilityLevel.Debugger)]
        public float PowerPointWindowHeight
        {
            get
            {
                if (this.PowerPointApplication == null)
                    return 0;

                return this.PowerPointApplication.Height;
            }
            set
            {
                if (this.PowerPointApplication == null)
                    return;

                this.PowerPointApplication.Height = value;
            }
        }

        [Browsable(false)]
        [Description("Width of the PowerPoint application window.")]
        [MemberVisibility(MemberVisibilityLevel.Debugger)]
        public float PowerPointWindowWidth
        {
            get
            {
                if (this.PowerPointApplication == null)
                    return 0;

                return this.PowerPointApplication.Width;
            }
            set
            {
                if (this.PowerPointApplication == null)
                    return;

                this.PowerPointApplication.Width = value;
            }
        }

        /// <summary>
        /// Slides of the presentation this connector opened. AddSlide, DeleteSlide, GetSlide, the
        /// clipboard methods, ReplaceText and StartSlideShow all validate their indices against
        /// this collection.
        /// </summary>
        [Browsable(false)]
        [Description("Slides collection in the PowerPoint presentation opened by the connector.")]
        [MemberVisibility(MemberVisibilityLevel.Debugger)]
        public PP.Slides PowerPointPresentationSlides
        {
            get { return this.PowerPointPresentation?.Slides; }
        }

        /// <summary>
        /// Assigning this path is what opens, switches or closes a presentation once the component
        /// is initialized. Before initialization the value is only stored and given a default
        /// extension, and CreateOfficeInstance reads it later.
        /// </summary>
        [Description("Presentation file name.")]
        [Category("Behavior")]
        [RefreshProperties(RefreshProperties.All)]
        [Editor("RaltaRix.Design.FileNameEditor, RaltaRix.Design", typeof(UITypeEditor))]
        [FileNameDialog("PowerPoint files (*.pptx; *.ppt; *.pptm)|*.pptx;*.ppt;*.pptm|All Files (*.*)|*.*", FileMustExist = false)]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public ExpandableFilePath Presentation
        {
            get { return mPresentationFileName; }
            set
            {
                if (value == null)
                    value = ExpandableFilePath.Empty;

                // In design mode only the FilePath text counts, compared without regard to case,
                // so picking the same file again with different casing does not restart
                // PowerPoint. At run time the type's own inequality operator decides what counts
                // as a change.
                bool changed;
                if (Site != null && Site.DesignMode)
                    changed = string.Compare(mPresentationFileName.FilePath, value.FilePath, StringComparison.OrdinalIgnoreCase) != 0;
                else
                    changed = mPresentationFileName != value;

                // Stored before any branch, so even a clear or an unchanged value replaces the
                // previously held object.
                mPresentationFileName = value;

                // An empty path releases the running instance, but only when the value actually
                // changed. This branch returns early, so the extension handling and restart logic
                // below never see an empty path.
                if (mPresentationFileName.IsEmpty)
                {
                    if (changed)
                        ReleaseOfficeInstance();

                    return;
                }

                // A path with no extension gets .pptx added. For example, report becomes
                // report.pptx, and report. also becomes report.pptx because Path.GetExtension
                // returns an empty string for a trailing dot. This keeps CreateOfficeInstance
                // opening or saving a PowerPoint file name.
                var extension = Path.GetExtension(mPresentationFileName.FilePath);
                if (string.IsNullOrEmpty(extension))
                    mPresentationFileName.FilePath = Path.ChangeExtension(mPresentationFileName.FilePath, ".pptx");

                // Only in the designer and only after initialization, the folder type is
                // recomputed from the new path by ExpandableFilePath.GetFolderType.
                if (mInitialized && Site != null && Site.DesignMode)
                    mPresentationFileName.Folder = ExpandableFilePath.GetFolderType(mPresentationFileName.FilePath);

                // A changed path on an initialized component first releases the current instance
                // and then creates a new one. The release must come first, because
                // CreateOfficeInstance returns at once while mPowerPoint is still set, and the old
                // file would stay open.
                if (mInitialized)
                {
                    if (changed)
                    {
                        this.ReleaseOfficeInstance();
                        this.CreateOfficeInstance();
                    }
                }
            }
        }
        /// <summary>
        /// Designer serialization writes the path only when one is set, so an empty path is left
        /// out of the generated code.
        /// </summary>
        bool ShouldSerializePresentation() { return !mPresentationFileName.IsEmpty; }

        /// <summary>
        /// Read only under the New instance behavior. Open turns a missing file into an
        /// OfficeException. Any other mode lets CreateOfficeInstance create a blank presentation
        /// and save it at the path.
        /// </summary>
        [Description("Specifies how presentation file should be opened.")]
        [Category("Behavior")]
        [DefaultValue(OfficeFileMode.Create)]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public OfficeFileMode Mode { get; set; }

        /// <summary>
        /// Writing this while an instance exists changes the application window at once. Otherwise
        /// the value waits in mVisible, and CreateOfficeInstance applies it after the presentation
        /// is opened or bound.
        /// </summary>
        [Description("Microsoft PowerPoint main window visibility.")]
        [Category("Behavior")]
        [DefaultValue(true)]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public override bool Visible
        {
            get { return mVisible; }
            set
            {
                mVisible = value;

                if (mPowerPoint != null)
                    mPowerPoint.Visible = mVisible ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;
            }
        }

        /// <summary>
        /// Joins the application's Version and Build strings with a dot. Returns an empty string
        /// when no instance is held.
        /// </summary>
        [Description("Microsoft PowerPoint version.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public override string Version
        {
            get
            {
                if (mPowerPoint == null)
                    return string.Empty;

                return string.Format("{0}.{1}", mPowerPoint.Version, mPowerPoint.Build);
            }
        }

        /// <summary>
        /// Counts slides of the application's active presentation, not necessarily the connector's
        /// own. Returns 0 when there is no active presentation.
        /// </summary>
        [Description("Number of Slides in the presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public int SlideCount
        {
            get
            {
                if (this.PowerPointApplicationSlides == null)
                    return 0;

                return this.PowerPointApplicationSlides.Count;
            }            
        }

        /// <summary>
        /// Each event below follows one pattern: a private handler receives the PowerPoint event
        /// with its COM arguments, discards them, and raises the public event with this component
        /// as sender and EventArgs.Empty. Subscribers therefore cannot tell which presentation,
        /// slide, window or selection triggered it.
        /// </summary>
        [Description("Occurs after a presentation is created.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler AfterNewPresentation;
        private void PowerPointEvents_AfterNewPresentation(PP.Presentation pres)
        {
            this.AfterNewPresentation?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs after an existing presentation is opened.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler AfterPresentationOpen;
        /// <summary>
        /// Fires for any presentation the application opens, including ones this connector did not
        /// request.
        /// </summary>
        private void PowerPointEvents_AfterPresentationOpen(PP.Presentation pres)
        {
            this.AfterPresentationOpen?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs after a color scheme is changed.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler ColorSchemeChanged;
        /// <summary>
        /// The changed slide range is not passed on to subscribers.
        /// </summary>
        private void PowerPointEvents_ColorSchemeChanged(PP.SlideRange slideRange)
        {
            this.ColorSchemeChanged?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs after a presentation is created, as it is added to the Presentations collection.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler NewPresentation;
        private void PowerPointEvents_NewPresentation(PP.Presentation pres)
        {
            this.NewPresentation?.Invoke(this, EventArgs.Empty);
        }

        [Description("Represents a Presentation object before it closes.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler PresentationBeforeClose;
        /// <summary>
        /// Runs for every presentation the application closes, not only this connector's file.
        /// </summary>
        private void PowerPointEvents_PresentationBeforeClose(PP.Presentation pres, ref bool cancel)
        {
            // Forced to false, so closing is never vetoed here. Subscribers cannot veto it either,
            // because they receive no cancel flag.
            cancel = false;
            // When the closing presentation is the connector's own, matched by FullName ignoring
            // case, the reference is dropped so later calls see null instead of a closed COM
            // object. mPowerPoint stays set, so methods that check only mPowerPoint still go ahead
            // and then fail on the presentation checks.
            if (this.PowerPointPresentation != null)
            {
                if (String.Compare(((PP._Presentation)pres).FullName, PowerPointPresentation.FullName, true) == 0)
                {
                    this.PowerPointPresentation = null;
                }
            }
            // Subscribers are notified after the reference is cleared. A handler reading
            // PowerPointPresentation for the connector's own file therefore already sees null.
            this.PresentationBeforeClose?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs before a presentation is saved.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler PresentationBeforeSave;
        private void PowerPointEvents_PresentationBeforeSave(PP.Presentation pres, ref bool cancel)
        {
            // As with closing, a save is never cancelled from here, and subscribers are told
            // nothing about which presentation is being saved.
            cancel = false;
            this.PresentationBeforeSave?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs immediately before any open presentation closes, as it is removed from the Presentations collection.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler PresentationClose;
        private void PowerPointEvents_PresentationClose(PP.Presentation pres)
        {
            this.PresentationClose?.Invoke(this, EventArgs.Empty);
        }

        [Description("Represents closing the final Presentation object.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler PresentationCloseFinal;
        private void PowerPointEvents_PresentationCloseFinal(PP.Presentation pres)
        {
            this.PresentationCloseFinal?.Invoke(this, EventArgs.Empty);
        }

        [Description("Represents closing the final Presentation object.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler PresentationNewSlide;
        /// <summary>
        /// Fires for a slide added to any open presentation. The new slide object itself is not
        /// passed on.
        /// </summary>
        private void PowerPointEvents_PresentationNewSlide(PP.Slide slide)
        {
            this.PresentationNewSlide?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs after an existing presentation is opened, as it is added to the Presentations collection.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler PresentationOpen;
        private void PowerPointEvents_PresentationOpen(PP.Presentation pres)
        {
            this.PresentationOpen?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs before a presentation is printed.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler PresentationPrint;
        private void PowerPointEvents_PresentationPrint(PP.Presentation pres)
        {
            this.PresentationPrint?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs before any open presentation is saved.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler PresentationSave;
        private void PowerPointEvents_PresentationSave(PP.Presentation pres)
        {
            this.PresentationSave?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when the local copy of a presentation that is part of a Document Workspace is synchronized with the copy on the server.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler PresentationSync;
        /// <summary>
        /// The synchronization event type is discarded, so subscribers cannot tell which sync stage
        /// occurred.
        /// </summary>
        private void PowerPointEvents_PresentationSync(PP.Presentation pres, Office.MsoSyncEventType eventType)
        {
            this.PresentationSync?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when any protected view window is activated.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler ProtectedViewWindowActivate;
        private void PowerPointEvents_ProtectedViewWindowActivate(PP.ProtectedViewWindow viewWindow)
        {
            this.ProtectedViewWindowActivate?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs immediately before a protected view window or a document in a protected view window closes.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler ProtectedViewWindowBeforeClose;
        private void PowerPointEvents_ProtectedViewWindowBeforeClose(PP.ProtectedViewWindow viewWindow, PP.PpProtectedViewCloseReason closeReason, ref bool cancel)
        {
            // Forced to false, so the protected view window always closes. The close reason
            // argument is dropped.
            cancel = false;
            this.ProtectedViewWindowBeforeClose?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs immediately before editing is enabled on the document in the specified protected view window.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler ProtectedViewWindowBeforeEdit;
        /// <summary>
        /// Unlike the other before-handlers here, this one leaves cancel exactly as PowerPoint
        /// passed it in.
        /// </summary>
        private void PowerPointEvents_ProtectedViewWindowBeforeEdit(PP.ProtectedViewWindow viewWindow, ref bool cancel)
        {
            this.ProtectedViewWindowBeforeEdit?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when a protected view window is deactivated.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler ProtectedViewWindowDeactivate;
        private void PowerPointEvents_ProtectedViewWindowDeactivate(PP.ProtectedViewWindow viewWindow)
        {
            this.ProtectedViewWindowDeactivate?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when a protected view window is opened.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler ProtectedViewWindowOpen;
        private void PowerPointEvents_ProtectedViewWindowOpen(PP.ProtectedViewWindow viewWindow)
        {
            this.ProtectedViewWindowOpen?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs at different times depending on the current view.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler SlideSelectionChanged;
        private void PowerPointEvents_SlideSelectionChanged(PP.SlideRange slideRange)
        {
            this.SlideSelectionChanged?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when you start a slide show.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler SlideShowBegin;
        private void PowerPointEvents_SlideShowBegin(PP.SlideShowWindow window)
        {
            this.SlideShowBegin?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs after a slide show ends, immediately after the last SlideShowNextSlide event occurs.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler SlideShowEnd;
        private void PowerPointEvents_SlideShowEnd(PP.Presentation pres)
        {
            this.SlideShowEnd?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs upon mouse-click or timing animation, but before the animated object becomes visible.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler SlideShowNextBuild;
        private void PowerPointEvents_SlideShowNextBuild(PP.SlideShowWindow window)
        {
            this.SlideShowNextBuild?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs on the next click of the slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler SlideShowNextClick;
        /// <summary>
        /// The animation effect that triggered the click is not forwarded.
        /// </summary>
        private void PowerPointEvents_SlideShowNextClick(PP.SlideShowWindow window, PP.Effect effect)
        {
            this.SlideShowNextClick?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs immediately before the transition to the next slide. For the first slide, occurs immediately after the SlideShowBegin event.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler SlideShowNextSlide;
        private void PowerPointEvents_SlideShowNextSlide(PP.SlideShowWindow window)
        {
            this.SlideShowNextSlide?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when the user clicks Next to move within the current slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler SlideShowOnNext;
        private void PowerPointEvents_SlideShowOnNext(PP.SlideShowWindow window)
        {
            this.SlideShowOnNext?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when the user clicks Previous to move within the current slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler SlideShowOnPrevious;
        private void PowerPointEvents_SlideShowOnPrevious(PP.SlideShowWindow window)
        {
            this.SlideShowOnPrevious?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when the application window or any document window is activated.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler WindowActivate;
        /// <summary>
        /// Activation and deactivation are raised for any document window in the application. The
        /// presentation and window arguments are dropped.
        /// </summary>
        private void PowerPointEvents_WindowActivate(PP.Presentation pres, PP.DocumentWindow window)
        {
            this.WindowActivate?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when you double-click the items in the views listed in the following table.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler WindowBeforeDoubleClick;
        /// <summary>
        /// Both right-click and double-click handlers leave cancel as received, and subscribers get
        /// no Selection.
        /// </summary>
        private void PowerPointEvents_WindowBeforeDoubleClick(PP.Selection selection, ref bool cancel)
        {
            this.WindowBeforeDoubleClick?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when you right-click a shape, a slide, a notes page, or some text. This event is triggered by the MouseUp event.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler WindowBeforeRightClick;
        private void PowerPointEvents_WindowBeforeRightClick(PP.Selection selection, ref bool cancel)
        {
            this.WindowBeforeRightClick?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when the application window or any document window is deactivated.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler WindowDeactivate;
        private void PowerPointEvents_WindowDeactivate(PP.Presentation pres, PP.DocumentWindow window)
        {
            this.WindowDeactivate?.Invoke(this, EventArgs.Empty);
        }

        [Description("Occurs when the selection of text, a shape, or a slide in the active document window changes, whether in the user interface or in code.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        [ForceOnNewThread(true)]
        public event EventHandler WindowSelectionChange;
        private void PowerPointEvents_WindowSelectionChange(PP.Selection selection)
        {
            this.WindowSelectionChange?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The only requirement checked is a non-empty FilePath. Whether the file exists is decided
        /// later, in CreateOfficeInstance together with Mode.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.VariableReference | MemberVisibilityLevel.Debugger)]
        public override bool CanCreateOfficeInstance()
        {
            if (string.IsNullOrEmpty(this.Presentation.FilePath))
                return false;

            return true;
        }

        [MemberVisibility(MemberVisibilityLevel.VariableReference | MemberVisibilityLevel.Debugger)]
        public override void CreateOfficeInstance()
        {
            // A second call while an instance is held does nothing. This is why the Presentation
            // setter must release before it recreates.
            if (mPowerPoint != null)
                return;

            EnsureOffice();

            // New behavior constructs an application object that this connector owns. Any other
            // behavior binds to the file through its moniker and uses whichever application serves
            // that presentation.
            if (this.InstanceBehavior == OfficeInstanceBehavior.New)
            {
                // An empty path counts as a missing file. Under Mode Open the method throws before
                // any COM object is created, so there is nothing to release afterwards.
                bool bFileExists = !mPresentationFileName.IsEmpty && File.Exists(mPresentationFileName.FilePath);
                if (!bFileExists && Mode == OfficeFileMode.Open)
                {
                    throw new OfficeException("Microsoft PowerPoint presentation '" + mPresentationFileName.FilePath + "' is not found.");
                }
                // Marked for Quit on release because this connector created the application.
                mClosePowerPoint = true;
                mPowerPoint = new PP.ApplicationClass();

                // Made visible straight away. The final visibility from mVisible is applied near
                // the end of this method, so a component configured as hidden ends up hidden.
                this.mPowerPoint.Visible = Office.MsoTriState.msoTrue;

                if (bFileExists)
                {                    
                    // Open receives the stored read-only flag, Untitled as false so the
                    // presentation keeps its file name, and a document window only when mVisible
                    // is set.
                    var readOnly = mPresentationReadOnly ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;
                    var visible = mVisible ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;
                    PowerPointPresentation = mPowerPoint.Presentations.Open(mPresentationFileName.FilePath, readOnly, Office.MsoTriState.msoFalse, visible);
                }
                else
                {
                    // For a new file the parent folder is created first, since SaveAs needs an
                    // existing directory. A bare file name yields an empty directory string and
                    // skips this step.
                    var directory = Path.GetDirectoryName(mPresentationFileName.FilePath);
                    if (!string.IsNullOrEmpty(directory) && !System.IO.Directory.Exists(directory))
                        Directory.CreateDirectory(directory);

                    var visible = mVisible ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;
                    // A blank presentation is created and saved immediately under the path in the
                    // default format, with font embedding passed as msoTriStateMixed. After this
                    // step the presentation has a file name, so a later Save writes to that file.
                    PowerPointPresentation = mPowerPoint.Presentations.Add(visible);
                    PowerPointPresentation.SaveAs(mPresentationFileName.FilePath, PP.PpSaveAsFileType.ppSaveAsDefault, Office.MsoTriState.msoTriStateMixed);
                }
            }
            else
            {
                // BindToMoniker resolves the file path to its presentation object. The application
                // is then taken from that presentation rather than constructed.
                PowerPointPresentation = (PP._Presentation)Marshal.BindToMoniker(mPresentationFileName.FilePath);
                mPowerPoint = PowerPointPresentation.Application;

                // A hidden application at this point is treated as one the bind brought up, so it
                // is shown and marked for Quit on release. An application that is already visible
                // is left running when the connector releases.
                if (mPowerPoint.Visible == Office.MsoTriState.msoFalse)
                {
                    mPowerPoint.Visible = Office.MsoTriState.msoTrue;
                    mClosePowerPoint = true;
                }
            }

            // From here the instance counts as running. The visibility below overrides the
            // forced-visible state set in either branch, and events are attached last, once both
            // mPowerPoint and the presentation are in place.
            mIsRunning = true;

            mPowerPoint.Visible = mVisible ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;

            AttachEvents();
        }

        [MemberVisibility(MemberVisibilityLevel.VariableReference | MemberVisibilityLevel.Debugger)]
        public override void ReleaseOfficeInstance()
        {
            // With no instance held, the method returns at once, so repeated calls cause no
            // further COM calls.
            if (mPowerPoint == null)
                return;

            DetachEvents();

            // The presentation can already be null if PowerPoint closed it and the before-close
            // handler cleared it. In that case only the application itself is dealt with.
            if (this.PowerPointPresentation != null)
                this.PowerPointPresentation.Close();

            // only close powerpoint if opened as a new instance and no other presentations opened
            if (this.mClosePowerPoint)
            {
                // An owned application is still left running when other presentations remain open,
                // for example files the user opened in the same application. Quit is called only
                // when the application holds no presentations after the connector's own has
                // closed.
                if (mPowerPoint.Presentations != null && mPowerPoint.Presentations.Count > 0)
                    mClosePowerPoint = false;

                if (this.mClosePowerPoint)
                    mPowerPoint.Quit();
            }

            // All state is reset whether or not Quit ran. A following CreateOfficeInstance
            // therefore always starts from scratch instead of returning early.
            this.PowerPointPresentation = null;
            mPowerPoint = null;
            mClosePowerPoint = false;
            mIsRunning = false;

            // Two collect-and-wait passes let the runtime callable wrappers of COM objects,
            // including those from chained property reads, be finalized and drop their references.
            // The second pass picks up objects that only became unreachable after the first pass's
            // finalizers ran.
            GC.Collect();
            GC.WaitForPendingFinalizers();

            GC.Collect();
            GC.WaitForPendingFinalizers();
        }

        [MemberVisibility(MemberVisibilityLevel.VariableReference | MemberVisibilityLevel.Debugger)]
        public override void OnInitializationComplete(object sender)
        {
            // mCheckPowerPoint is set before the base class completes initialization.
            mCheckPowerPoint = true;
            base.OnInitializationComplete(sender);
        }

        [Description("Opens a new presentation using supplied file name.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public void Open(string presentation)
        {
            // Whitespace-only names are rejected. The read-only flag is reset so that this
            // overload always opens the file writable.
            if (string.IsNullOrWhiteSpace(presentation))
                throw new ArgumentNullException(nameof(presentation));

            mPresentationReadOnly = false;
            // The string converts implicitly to ExpandableFilePath, and the setter does the real
            // work. On a component that is not yet initialized, nothing opens at this point.
            this.Presentation = presentation;
        }

        [Description("Opens a new presentation using supplied file name. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool Open(string presentation, out string message)
        {
            // Wraps the throwing overload. Any exception, such as OfficeException for a missing
            // file under Mode Open or a COM error, is traced, published and returned as false with
            // the exception message.
            try
            {
                this.Open(presentation);
                
                message = String.Empty;
                return true;
            }
            catch(Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(Open)} - Exception thrown while opening presentation '{presentation}'.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Opens a new presentation using supplied file name and read only prooperty. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool Open(string presentation, bool readOnly, out string message)
        {
            try
            {
                // The blank-name check sits inside the try, so a blank name comes back as false
                // with a message rather than as an exception.
                if (string.IsNullOrWhiteSpace(presentation))
                    throw new ArgumentNullException(nameof(presentation));

                // The flag must be stored before Presentation is assigned, because the setter can
                // call CreateOfficeInstance, which reads it when opening the file.
                mPresentationReadOnly = readOnly;
                this.Presentation = presentation;

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(Open)} - Exception thrown while opening presentation '{presentation}'.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Closes a currently opened presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public override void Close()
        {
            // Closes through the Presentation setter, which releases the instance when the stored
            // path changes to one that reports IsEmpty. This method does not save, so call Save
            // first to keep changes.
            this.Presentation = string.Empty;
        }

        [Description("Saves currently opened presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public void Save()
        {
            // With no presentation this returns silently. The overload below reports that case
            // instead.
            if (this.PowerPointPresentation != null)
                this.PowerPointPresentation.Save();
        }

        [Description("Saves currently opened presentation. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool Save(out string message)
        {
            if (this.PowerPointPresentation == null)
            {
                message = $"{nameof(PowerPointPresentation)} is null.";
                return false;
            }

            try
            {
                this.PowerPointPresentation.Save();

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(Save)} - Exception thrown while saving presentation.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Saves currently opened presentation under a new file name.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public void SaveAs(string fileName)
        {
            // Afterwards PowerPoint treats the presentation as the new file, while the
            // Presentation property still holds the old path. A later path change or release
            // therefore does not refer back to the SaveAs target.
            if (String.IsNullOrEmpty(fileName))
                throw new ArgumentNullException(nameof(fileName));

            if (this.PowerPointPresentation != null)
                this.PowerPointPresentation.SaveAs(fileName, PP.PpSaveAsFileType.ppSaveAsDefault, Office.MsoTriState.msoTriStateMixed);
        }

        [Description("Saves currently opened presentation under a new file name. Returns false and error message if operation fails.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool SaveAs(string fileName, out string message)
        {
            if (this.PowerPointPresentation == null)
            {
                message = $"{nameof(PowerPointPresentation)} is null.";
                return false;
            }

            try
            {
                // Inside the try, so a blank name is reported as false with a message, after the
                // presentation check has already passed.
                if (string.IsNullOrWhiteSpace(fileName))
                    throw new ArgumentNullException(nameof(fileName));

                this.PowerPointPresentation.SaveAs(fileName, PP.PpSaveAsFileType.ppSaveAsDefault, Office.MsoTriState.msoTriStateMixed);

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(SaveAs)} - Exception thrown while saving presentation as '{fileName}'.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Runs a Visual Basic macro or calls a function.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public object RunMacro(string macroName)
        {
            // Rejects an empty name and a missing instance, then delegates with every optional
            // parameter null. The overload below turns each null into Type.Missing.
            if (string.IsNullOrEmpty(macroName))
                throw new ArgumentNullException(nameof(macroName));

            if (mPowerPoint == null)
                throw new OfficeException(string.Format(NO_COM_INSTANCE, "PowerPoint"));

            return RunMacro(macroName, null, null, null, null, null);
        }

        [Description("Runs a Visual Basic macro or calls a function. All param1-param5 parameters are optional.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public object RunMacro(string macroName, object param1, object param2, object param3, object param4, object param5)
        {
            if (string.IsNullOrEmpty(macroName))
                throw new ArgumentNullException(nameof(macroName));

            if (mPowerPoint == null)
                throw new OfficeException(string.Format(NO_COM_INSTANCE, "PowerPoint"));

            // COM treats Type.Missing as an omitted optional argument, so a null parameter is
            // omitted rather than passed, and a caller cannot pass an actual null to a macro. For
            // example, RunMacro with name Update, 5 and four nulls calls Run with 5 and four
            // omitted arguments.
            object missing = Type.Missing;
            if (param1 == null)
                param1 = missing;

            if (param2 == null)
                param2 = missing;

            if (param3 == null)
                param3 = missing;

            if (param4 == null)
                param4 = missing;

            if (param5 == null)
                param5 = missing;

            // The macro's return value comes back as object. Exceptions from Run are not caught
            // and reach the caller unchanged.
            return mPowerPoint.Run(macroName, param1, param2, param3, param4, param5);
        }

        [Description("Exports presentation to pdf.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool ExportToPdf(string path, out string message)
        {
            // Checks run in a fixed order, application then presentation then path, each with its
            // own message. Only the SaveAs call itself is inside the try.
            if (this.mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (this.PowerPointPresentation == null)
            {
                message = $"{nameof(PowerPointPresentation)} is null.";
                return false;
            }
            if (String.IsNullOrEmpty(path))
            {
                message = "Path not specified.";
                return false;
            }

            try
            {
                // SaveAs with ppSaveAsPDF writes a PDF copy and passes true for font embedding.
                // The connector keeps working with the same presentation object afterwards.
                PowerPointPresentation.SaveAs(path, PP.PpSaveAsFileType.ppSaveAsPDF, Office.MsoTriState.msoTrue);

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(ExportToPdf)} - Exception thrown while exporting presentation to pdf.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Activate Powerpoint, bringing it into focus.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool Activate(out string message)
        {
            if (this.mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            try
            {
                // Any COM failure while activating is traced and published, then returned as false
                // with its message.
                this.mPowerPoint.Activate();
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(Activate)} - Exception thrown while attempting to activate powerpoint.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Apply a theme to all slides in the presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool ApplyTheme(string themeFile, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (this.PowerPointPresentation == null)
            {
                message = $"{nameof(PowerPointPresentation)} is null.";
                return false;
            }

            try
            {
                // The theme path is passed on without any check of its own. A null or missing
                // theme file surfaces as a COM exception and returns false.
                PowerPointPresentation.ApplyTheme(themeFile);
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(ApplyTheme)} - Exception thrown while attempting to apply theme.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Returns number of shapes in a slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public int ShapeCount(PP.Slide slide)
        {
            // There is no null check on slide. A null slide throws NullReferenceException inside
            // the try and is reported as 0 shapes, the same result as an empty slide.
            try
            {
                return slide.Shapes.Count;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(ShapeCount)} - Exception thrown while attempting to remove slide.");
                Diagnostic.PublishException(ex);
                return 0;
            }
        }

        [Description("Add a slide to the presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool AddSlide(int index, PP.PpSlideLayout layout, out PP._Slide slide, out string message)
        {
            // Cleared first, so every false return leaves slide as null.
            slide = null;

            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            var slides = this.PowerPointPresentationSlides;
            if (slides == null)
            {
                message = "Presentation not initialized.";
                return false;
            }

            // Index 0 means append: with 3 slides it becomes 4. The valid range is 1 through Count
            // plus 1, because Add inserts at the given position and Count plus 1 appends. With 3
            // slides, -1 and 5 are rejected.
            if (index == 0)
                index = slides.Count + 1;

            int iMin = 1;
            int iMax = slides.Count + 1;

            if (index < iMin || index > iMax)
            {
                message = $"Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                slide = slides.Add(index, layout);

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(AddSlide)} - Exception thrown while attempting to add slide.");
                Diagnostic.PublishException(ex);

                slide = null;
                message = ex.Message;
                return false;
            }
        }

        [Description("Set the current slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool SetActiveSlide(int index, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            var slides = this.PowerPointPresentationSlides;
            if (slides == null)
            {
                message = "Presentation not initialized.";
                return false;
            }

            // Only existing slides are accepted, 1 through Count. An empty presentation rejects
            // every index, and the message then reads between 1 and 0.
            int iMin = 1;
            int iMax = slides.Count;

            if (index < iMin || index > iMax)
            {
                message = $"Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // Select is a COM call on the slide. Any error it raises is reported as false with
                // its message.
                slides[index].Select();

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(SetActiveSlide)} - Exception thrown while attempting to delete slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Delete a slide from the presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool DeleteSlide(int index, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            var slides = this.PowerPointPresentationSlides;
            if (slides == null)
            {
                message = "Presentation not initialized.";
                return false;
            }

            // Same bounds as SetActiveSlide. Index 0 is not treated as last here and is rejected.
            int iMin = 1;
            int iMax = slides.Count;

            if (index < iMin || index > iMax)
            {
                message = $"Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // After a deletion, later slides shift down by one. Removing several slides by
                // index should therefore go from the highest index downward.
                slides[index].Delete();

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(DeleteSlide)} - Exception thrown while attempting to delete slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Get a slide from the presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool GetSlide(int index, out PP._Slide slide, out string message)
        {
            // Cleared first so that every false return leaves slide null.
            slide = null;

            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            var slides = this.PowerPointPresentationSlides;
            if (slides == null)
            {
                message = "Presentation not initialized.";
                return false;
            }

            int iMin = 1;
            int iMax = slides.Count;

            if (index < iMin || index > iMax)
            {
                message = $"Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // The returned slide is a live COM object tied to the presentation. It cannot be
                // used after ReleaseOfficeInstance has closed the presentation.
                slide = slides[index];

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(GetSlide)} - Exception thrown while attempting to get slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Get text from a slide's shape in the presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool GetTextFromSlide(PP.Slide slide, int shapeIndex, out string text, out string message)
        {
            // Cleared first so that every false return leaves text empty.
            text = string.Empty;

            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} cannot be null.";
                return false;
            }

            // An empty slide gets its own message here. Otherwise the range check below would
            // report a range of 1 to 0.
            if (slide.Shapes.Count == 0)
            {
                message = "No shapes exist on slide.";
                return false;
            }

            int iMin = 1;
            int iMax = slide.Shapes.Count;

            if (shapeIndex < iMin || shapeIndex > iMax)
            {
                message = $"{nameof(shapeIndex)} must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // A shape without a text frame, such as a picture, throws here and returns false.
                // ReplaceText avoids this by checking HasTextFrame first.
                text = slide.Shapes[shapeIndex].TextFrame.TextRange.Text;
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(GetTextFromSlide)} - Exception thrown while attempting to get text from a slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Add text to a section (shape) of an existing slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool AddTextToSlide(PP.Slide slide, int shapeIndex, string text, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} cannot be null.";
                return false;
            }

            // Shapes is read once and reused for both the range check and the write.
            var shapes = slide.Shapes;
            if (shapes == null)
            {
                message = "No shapes found on slide.";
                return false;
            }

            int iMin = 1;
            int iMax = shapes.Count;

            if (shapeIndex < iMin || shapeIndex > iMax)
            {
                message = $"Shape Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // Assigns the whole text of the shape, replacing any text that was already there.
                // An empty string clears the shape.
                shapes[shapeIndex].TextFrame.TextRange.Text = text;

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(AddTextToSlide)} - Exception thrown while attempting to add text to the slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Add picture to a section (shape) of an existing slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool AddPictureToSlide(PP.Slide slide, int shapeIndex, string picturePath, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} cannot be null.";
                return false;
            }

            var shapes = slide.Shapes;

            if (shapes == null)
            {
                message = "No shapes found on slide.";
                return false;
            }

            int iMin = 1;
            int iMax = shapes.Count;

            if (shapeIndex < iMin || shapeIndex > iMax)
            {
                message = $"Shape Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // The existing shape only supplies position and size. A new picture shape is added
                // with the same Left, Top, Width and Height, and the original shape stays on the
                // slide. LinkToFile false and SaveWithDocument true store the image in the
                // presentation.
                var theShape = shapes[shapeIndex];
                shapes.AddPicture(picturePath, Office.MsoTriState.msoFalse, Office.MsoTriState.msoTrue, theShape.Left, theShape.Top, theShape.Width, theShape.Height);
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(AddPictureToSlide)} - Exception thrown while attempting to add a picture to the slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Get shapes from a slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool GetSlideShapes(PP.Slide slide, out PP.Shapes shapes, out string message)
        {
            shapes = null;

            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} cannot be null.";
                return false;
            }

            try
            {
                // Returns the live Shapes collection. Its Count and indices change as shapes are
                // added or removed.
                shapes = slide.Shapes;

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(GetSlideShapes)} - Exception thrown while attempting to get shapes from a slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Copy a slide to the clipboard.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool CopySlide(int index, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            var slides = this.PowerPointPresentationSlides;
            if (slides == null)
            {
                message = "Presentation not initialized.";
                return false;
            }

            int iMin = 1;
            int iMax = slides.Count;

            if (index < iMin || index > iMax)
            {
                message = $"Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // Copy puts the slide on the system clipboard, where PasteSlide can pick it up.
                slides[index].Copy();
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(CopySlide)} - Exception thrown while attempting to copy slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Copy a slide to the clipboard, removing the slide from the presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool CutSlide(int index, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            var slides = this.PowerPointPresentationSlides;
            if (slides == null)
            {
                message = "Presentation not initialized.";
                return false;
            }

            int iMin = 1;
            int iMax = slides.Count;

            if (index < iMin || index > iMax)
            {
                message = $"Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // Cut removes the slide, so later slides shift down by one, and the slide stays on
                // the clipboard for PasteSlide.
                slides[index].Cut();

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(CutSlide)} - Exception thrown while attempting to cut slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Add the slide currently stored in the clipbaord to the presentation.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool PasteSlide(int index, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            var slides = this.PowerPointPresentationSlides;
            if (slides == null)
            {
                message = "Presentation not initialized.";
                return false;
            }

            // Same convention as AddSlide: 0 appends after the last slide, and the valid range is
            // 1 through Count plus 1.
            if (index == 0)
                index = slides.Count + 1;

            int iMin = 1;
            int iMax = slides.Count + 1;

            if (index < iMin || index > iMax)
            {
                message = $"Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // Paste inserts the clipboard contents at the index. If the clipboard holds
                // nothing PowerPoint can paste as slides, the COM error is returned as false with
                // its message.
                slides.Paste(index);
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(PasteSlide)} - Exception thrown while attempting to paste slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Set the transition attributes of a slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool SetSlideTransition(PP.Slide slide, PP.PpEntryEffect entryEffect, PP.PpTransitionSpeed speed, float advanceTime, bool advanceOnTime, bool advanceOnClick, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} not initialized.";
                return false;
            }

            try
            {
                // The properties are written one at a time, so if a later write throws, the
                // earlier ones stay applied. advanceTime is in seconds and is used during the show
                // only when advanceOnTime is true.
                slide.SlideShowTransition.EntryEffect = entryEffect;
                slide.SlideShowTransition.Speed = speed;
                slide.SlideShowTransition.AdvanceTime = advanceTime;
                slide.SlideShowTransition.AdvanceOnTime = advanceOnTime ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;
                slide.SlideShowTransition.AdvanceOnClick = advanceOnClick ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(SetSlideTransition)} - Exception thrown while attempting to set slide transition.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Set the font for the text in a shape.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool SetTextFont(PP.Slide slide, int shapeIndex, string fontName, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} not initialized.";
                return false;
            }

            // Only null is rejected. An empty or unknown font name is passed to PowerPoint as is.
            if (fontName == null)
            {
                message = $"{nameof(fontName)} not initialized.";
                return false;
            }

            int iMin = 1;
            int iMax = slide.Shapes.Count;

            if (shapeIndex < iMin || shapeIndex > iMax)
            {
                message = $"Shape Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                slide.Shapes[shapeIndex].TextFrame.TextRange.Font.Name = fontName;
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(SetTextFont)} - Exception thrown while attempting to set text font.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Set the font size for the text in a shape.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool SetTextSize(PP.Slide slide, int shapeIndex, float fontSize, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} not initialized.";
                return false;
            }

            // This method and SetTextSize have no separate empty-slide check, so an empty slide
            // fails the range check with a message that reads between 1 and 0.
            int iMin = 1;
            int iMax = slide.Shapes.Count;

            if (shapeIndex < iMin || shapeIndex > iMax)
            {
                message = $"Shape Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                slide.Shapes[shapeIndex].TextFrame.TextRange.Font.Size = fontSize;
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(SetTextSize)} - Exception thrown while attempting to set text slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Set the font color for the text in a shape.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool SetTextColor(PP.Slide slide, int shapeIndex, System.Drawing.Color fontColor, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} not initialized.";
                return false;
            }

            int iMin = 1;
            int iMax = slide.Shapes.Count;

            if (shapeIndex < iMin || shapeIndex > iMax)
            {
                message = $"Shape Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // Office stores RGB as a number with red in the low byte, so the hex text is built
                // in blue, green, red order. For example, R 0x12, G 0x34, B 0x56 gives 563412,
                // which parses to 5649426. Pure red gives 0000FF, which is 255.
                if (!Int32.TryParse(string.Format("{0:X2}{1:X2}{2:X2}", fontColor.B, fontColor.G, fontColor.R),
                        System.Globalization.NumberStyles.HexNumber,
                        System.Globalization.CultureInfo.InvariantCulture, out int iral))
                {
                    message = $"Failed to set text color to {fontColor}";
                    return false;
                }

                slide.Shapes[shapeIndex].TextFrame.TextRange.Font.Color.RGB = iral;
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(SetTextColor)} - Exception thrown while attempting to set text color.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Set the style for the text in a shape.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool SetTextStyle(PP.Slide slide, int shapeIndex, bool bold, bool italic, bool underline, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} not initialized.";
                return false;
            }
            // An empty slide gets its own message before the range check.
            if (slide.Shapes.Count == 0)
            {
                message = "No shapes exist on slide.";
                return false;
            }

            int iMin = 1;
            int iMax = slide.Shapes.Count;

            if (shapeIndex < iMin || shapeIndex > iMax)
            {
                message = $"Shape Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // Each of the three writes fetches the shape again through the indexer. If one
                // write throws, the earlier style changes stay applied.
                slide.Shapes[shapeIndex].TextFrame.TextRange.Font.Bold = bold ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;
                slide.Shapes[shapeIndex].TextFrame.TextRange.Font.Italic = italic ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;
                slide.Shapes[shapeIndex].TextFrame.TextRange.Font.Underline = underline ? Office.MsoTriState.msoTrue : Office.MsoTriState.msoFalse;
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(SetTextStyle)} - Exception thrown while attempting to set text style.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Find and replace text.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool ReplaceText(string fromText, string toText, int slideIndex, int shapeIndex, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            var slides = this.PowerPointPresentationSlides;
            if (slides == null)
            {
                message = "Presentation not initialized.";
                return false;
            }

            // Null is rejected for both strings. An empty fromText passes here but makes
            // string.Replace throw ArgumentException inside the try, which returns false.
            if (fromText == null)
            {
                message = $"{nameof(fromText)} not initialized.";
                return false;
            }

            if (toText == null)
            {
                message = $"{nameof(toText)} not initialized.";
                return false;
            }

            try
            {
                // A slideIndex of 0 means every slide. Any other value selects that single slide
                // with no range check, so an out-of-range index throws inside the try and returns
                // false.
                int iSlideMin, iSlideMax;
                if (slideIndex == 0)
                {
                    iSlideMin = 1;
                    iSlideMax = slides.Count;
                }
                else
                {
                    iSlideMin = slideIndex;
                    iSlideMax = slideIndex;
                }

                for (int i = iSlideMin; i <= iSlideMax; i++)
                {
                    int iShapeMin, iShapeMax;
                    // A slideIndex of 0 ignores shapeIndex and searches every shape on every
                    // slide. With slideIndex 2 and shapeIndex 0, all shapes on slide 2 are
                    // searched. With slideIndex 2 and shapeIndex 3, only shape 3 of slide 2 is
                    // searched.
                    if (slideIndex == 0 ||  shapeIndex == 0)
                    {
                        iShapeMin = 1;
                        iShapeMax = slides[i].Shapes.Count;
                    }
                    else
                    {
                        iShapeMin = shapeIndex;
                        iShapeMax = shapeIndex;
                    }

                    for (int j = iShapeMin; j <= iShapeMax; j++)
                    {
                        // Shapes without a text frame are skipped rather than throwing, so
                        // pictures and charts in the range do not stop the loop.
                        if (slides[i].Shapes[j].HasTextFrame == Office.MsoTriState.msoTrue)
                        {
                            // string.Replace is ordinal and case-sensitive and replaces every
                            // occurrence in the shape. If a later shape throws, the shapes already
                            // rewritten keep their new text.
                            slides[i].Shapes[j].TextFrame.TextRange.Text = slides[i].Shapes[j].TextFrame.TextRange.Text.Replace(fromText, toText);
                        }
                    }
                }
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(ReplaceText)} - Exception thrown while attempting to replace text.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Paste a chart to a slide at the given shape.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool PasteChart(PP.Slide slide, int shapeIndex, out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (slide == null)
            {
                message = $"{nameof(slide)} not initialized.";
                return false;
            }

            if (slide.Shapes == null)
            {
                message = "No shapes found on slide.";
                return false;
            }
            int iMin = 1;
            int iMax = slide.Shapes.Count;
            if (shapeIndex < iMin || shapeIndex > iMax)
            {
                message = $"Shape Index must be between {iMin} and {iMax}.";
                return false;
            }
            try
            {
                // Shapes.Paste inserts whatever the clipboard holds, not only charts. The pasted
                // range then takes the target shape's position and size, and the target shape
                // stays on the slide.
                PP.ShapeRange newRange = slide.Shapes.Paste();

                newRange.Left = slide.Shapes[shapeIndex].Left;
                newRange.Top = slide.Shapes[shapeIndex].Top;
                newRange.Width = slide.Shapes[shapeIndex].Width;
                newRange.Height = slide.Shapes[shapeIndex].Height;

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(PasteChart)} - Exception thrown while attempting to paste chart to slide.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Refresh all the linked charts with the originating data.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool RefreshChartData(out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            if (this.PowerPointPresentation == null)
            {
                message = $"{nameof(PowerPointPresentation)} is null.";
                return false;
            }
            try
            {
                // UpdateLinks refreshes linked objects in the connector's presentation from their
                // sources. A source that cannot be reached shows up as an exception and a false
                // return.
                this.PowerPointPresentation.UpdateLinks();
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(RefreshChartData)} - Exception thrown while attempting to refresh chart data.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("Start the slide show from the given slide.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool StartSlideShow(int slideIndex, out string message)
        {
            message = String.Empty;
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            var slides = this.PowerPointPresentationSlides;
            if (slides == null)
            {
                message = "Presentation not initialized.";
                return false;
            }

            // A slideIndex of 0 starts the show at the first slide.
            if (slideIndex == 0)
                slideIndex = 1;

            int iMin = 1;
            int iMax = slides.Count;

            if (slideIndex < iMin || slideIndex > iMax)
            {
                message = $"Index must be between {iMin} and {iMax}.";
                return false;
            }

            try
            {
                // Set the slide show to start at a specific slide 
                this.mPowerPoint.ActivePresentation.SlideShowSettings.RangeType = PP.PpSlideShowRangeType.ppShowSlideRange;
                // The range runs from the chosen slide to the last slide. The index was validated
                // against the connector's presentation, while these settings go to the
                // application's active presentation, so both refer to the same file only when it
                // has focus.
                this.mPowerPoint.ActivePresentation.SlideShowSettings.StartingSlide = slideIndex;
                this.mPowerPoint.ActivePresentation.SlideShowSettings.EndingSlide = this.mPowerPoint.ActivePresentation.Slides.Count;

                // The application is activated before Run starts the show.
                mPowerPoint.Activate();

                this.mPowerPoint.ActivePresentation.SlideShowSettings.Run();

                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(StartSlideShow)} - Exception thrown while attempting to start slideshow.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }

        [Description("End the slide show.")]
        [MemberVisibility(MemberVisibilityLevel.VariableReference)]
        public bool EndSlideShow(out string message)
        {
            if (mPowerPoint == null)
            {
                message = "PowerPoint not initialized.";
                return false;
            }

            // If no slide show is running, reading SlideShowWindow throws a COM exception, which
            // is returned as false with its message.
            try
            {
                // Exit the slide show 
                this.mPowerPoint.ActivePresentation.SlideShowWindow.View.Exit();
                
                message = String.Empty;
                return true;
            }
            catch (Exception ex)
            {
                Diagnostic.TraceError(TraceCategory.OFFICE, $"{nameof(MicrosoftPowerPoint)}.{nameof(EndSlideShow)} - Exception thrown while attempting to end slideshow.");
                Diagnostic.PublishException(ex);

                message = ex.Message;
                return false;
            }
        }
    }
}
