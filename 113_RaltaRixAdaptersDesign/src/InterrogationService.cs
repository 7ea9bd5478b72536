/*
 * Runs interactive control interrogation for one adapter: it starts the adapter, shows a WPF
 * interrogation form, and turns a mouse drag over the form's target image (or a timed, hands-free
 * countdown) into hover and release calls on whichever designer the target provider finds under
 * the screen point. StartInterrogation creates the options and the form, starts the adapter and
 * raises Starting (cancelable) and then Started. Stopping, failure or closing the form all go
 * through CleanUpInterrogation, which hides the form and drops both the form and the options, so
 * the next start builds fresh ones. A suspend manager raises events that set a flag; while it is
 * set, a release does nothing, and the form shows the suspension. The message and dialog helpers
 * make the form the owner of each dialog only while that call lasts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using RaltaRix.Adapters.Design.Interrogation;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Services;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Adapters.Design
{
    /// <summary>
    /// Keeps one interrogation session per adapter. The fields below are shared by the UI thread,
    /// the designer event callbacks and the delayed-interrogation thread, so most form access goes
    /// through the form's dispatcher.
    /// </summary>
    public class InterrogationService : IInterrogationService, IInterrogationUIService, IControlCreationErrorService, IDisposable
    {
        /// <summary>
        /// Shown by RevertToLegacyMatchRules; the revert goes ahead only if the user confirms it,
        /// or if no message service is available to ask.
        /// </summary>
        private const string CONVERT_TO_LEGACY_WARNING = 
            "To disable X-ray Vision for this control, the system must replace the TorrovioId match rule for this control and all of its descendants. Be aware that to revert these changes, you would have to interrogate the control again. Are you sure you want to continue?";
        /// <summary>
        /// Created on the first StartInterrogation and set back to null by CleanUpInterrogation and
        /// Dispose. While it is null, the mode and global-option properties return fixed defaults
        /// and their setters do nothing.
        /// </summary>
        private InterrogationOptions mInterrogationOptions;
        /// <summary>
        /// The designer now under the cursor. MouseMove sets it; mouse down, the end of every
        /// interrogation and the exception handler clear it, so at most one designer has received
        /// OnMouseEnter without a matching OnMouseLeave.
        /// </summary>
        private IInterrogationTargetDesigner mCurrentDesigner;
        private IInterrogationTargetProvider mProvider;
        private bool mInterrogating;
        private bool mIsCreatingControls;
        /// <summary>
        /// Null until AutoMinimizeDisabled first reads the app setting; after that it holds the
        /// parsed result for the rest of the service's life.
        /// </summary>
        private bool? mDisableAutoMinimize;
        private IAdapter mAdapter;
        /// <summary>
        /// Static keys for the per-instance EventHandlerList. Every instance uses the same keys,
        /// but each instance stores its handlers in its own list.
        /// </summary>
        private static readonly object mInterrogationStartingEvent = new object();
        private static readonly object mInterrogationStartedEvent = new object();
        private static readonly object mInterrogationStoppedEvent = new object();
        private static readonly object mInterrogationFailedEvent = new object();
        private EventHandlerList mEvents;
        private InterrogationForm mForm;
        /// <summary>
        /// The window that was in the foreground when StartInterrogation ran. RestoreStudio and
        /// MinimizeStudio act on this window.
        /// </summary>
        private System.IntPtr mStudioWindowHandle;
        private const string DISABLE_AUTO_MINIMIZE = "DisableAutoMinimize";
        /// <summary>
        /// Guards mDelayedInterrogationActive between the UI thread and the countdown thread. It
        /// also keeps the final delayed interrogation from overlapping the checkbox being
        /// unchecked.
        /// </summary>
        object mThreadLock = new object();
        private Thread mDelayedInterrogationThread;
        /// <summary>
        /// True while a countdown thread is running; a mouse down that arrives during a countdown
        /// is ignored.
        /// </summary>
        private bool mDelayedInterrogationActive;
        private DateTime mStartDelayTime;
        private const string CLASS_NAME = "InterrogationService";
        private const string SUSPEND_DELAY = "InterrogationSuspendDelay";
        private const string RESUME_DELAY = "InterrogationResumeDelay";
        /// <summary>
        /// Used as the fallback for both the suspend and resume delays, and as the sleep in
        /// milliseconds between countdown ticks.
        /// </summary>
        private const int DEFAULT_DELAY = 100;
        private const string TORROVIO_SERVICE_NAME = "Torrovio Notification Manager service";
        private const string DEBUG_MATCHING_MODE = "Debug Matching";
        private const string REPLACE_CONTROL_MODE = "Replace Control";
        private readonly IInterrogationFormSettingsService mInterrogationFormSettingsService;
        private IDesignerEventService mDesignerEventService;
        private ISelectionService mSelectionService;
        private IExtendedUIService mUIService;
        /// <summary>
        /// Set and cleared by the suspend manager's events. While it is true,
        /// InterrogateCurrentTargetInternal logs and returns without calling the designer's
        /// OnMouseUp.
        /// </summary>
        private bool mInterrogationSuspended;

        private SuspendManager mSuspendManager;
        /// <summary>
        /// The form's visibility as recorded before it was hidden for another designer.
        /// OnActiveDesignerChanged uses it to put the form back when this adapter's designer is
        /// active again.
        /// </summary>
        private Visibility mOldVisibility;

        /// <summary>
        /// Only wires up services and events here; the form and the options are not created until
        /// interrogation starts or a show method runs. Both delays must be read before the
        /// SuspendManager is built, because they are its constructor arguments.
        /// </summary>
        public InterrogationService(IAdapter adapter, IInterrogationTargetProvider provider)
        {
            mProvider = provider;
            mAdapter = adapter;
            // Subscribing to Stopped lets an adapter stop that happens elsewhere end the session
            // through OnStopped.
            mAdapter.Stopped += OnStopped;
            mDesignerEventService = 
                adapter.Site.GetService(typeof(IDesignerEventService)) as IDesignerEventService;
            if (mDesignerEventService is not null)
            {
                mDesignerEventService.ActiveDesignerChanged += OnActiveDesignerChanged;
            }
            mSelectionService = adapter.Site.GetService(typeof(ISelectionService)) as ISelectionService;
            mInterrogationFormSettingsService = adapter.Site.GetService<IInterrogationFormSettingsService>(true);
            mUIService = adapter.Site.GetService(typeof(IExtendedUIService)) as IExtendedUIService;
            // The extended UI service is the only service checked here and missing it throws. The
            // designer event and selection services may be null and are checked where they are
            // used.
            if (mUIService is null)
            {
                throw new Torrovio.Exceptions.BaseApplicationException("The InterrogationService was unable to retrieve the IUIService.");
            }
            // Example: a configured value of "250" gives 250, while a blank, non-numeric or
            // non-positive value gives DEFAULT_DELAY (100).
            int suspendDelay = GetDelayFromAdvancedConfiguration(SUSPEND_DELAY, DEFAULT_DELAY);
            int resumeDelay = GetDelayFromAdvancedConfiguration(RESUME_DELAY, DEFAULT_DELAY);
            
            
            mSuspendManager = new SuspendManager(suspendDelay, resumeDelay);
            mSuspendManager.SuspendInterrogationEvent += OnSuspendInterrogationEvent;
            mSuspendManager.ResumeInterrogationEvent += OnResumeInterrogationEvent;
        }

        /// <summary>
        /// Builds the form with the application dispatcher's synchronous Invoke, so the window is
        /// always created on the UI thread even when the caller is another thread. It passes
        /// mInterrogationOptions as they stand, and AddMode does nothing if they are null.
        /// </summary>
        private void InitializeForm()
        {
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                mForm = new InterrogationForm(mAdapter.Site, mInterrogationOptions);
                mForm.Closing += OnFormClosing;
                FormInformation formInformation = mInterrogationFormSettingsService.GetFormInformation();
                mForm.WindowState = formInformation.WindowState;
                //It is incredibly important that we ensure the window will be on screen once it is loaded 
                //Therefore we check that the location we save to is visible.
                if (formInformation.Left < 0 || formInformation.Top + mForm.Height > SystemParameters.WorkArea.Bottom
                    || formInformation.Left + mForm.Width > SystemParameters.WorkArea.Right)
                {
                    mForm.Top = SystemParameters.WorkArea.Bottom - mForm.Height;
                }
                else
                {
                    mForm.Top = formInformation.Top;
                    mForm.Left = formInformation.Left;
                }
                mForm.InterrogationTargetImage.MouseDown += OnMouseDown;
                mForm.InterrogationTargetImage.MouseMove += OnMouseMove;
                mForm.InterrogationTargetImage.MouseUp += OnMouseUp;
                mForm.ClearErrorsButton.Click += OnClearErrorsClick;
                mForm.ErrorsList.MouseDoubleClick += OnErrorsDoubleClick;
                mForm.ViewMatchRulesButton.Click += OnViewMatchRulesClick;
                mForm.DelayedInterrogationCheckbox.Unchecked += DelayedInterrogationCheckbox_Unchecked;
                mForm.LocationChanged += OnFormMoved;
                mForm.IsVisibleChanged += OnIsVisibleChanged;
                // PrepForInterrogation and InterrogateCurrentTargetInternal switch on these two
                // mode names.
                AddMode(DEBUG_MATCHING_MODE);
                AddMode(REPLACE_CONTROL_MODE);
            });
        }

        protected IDesignerEventService DesignerEventService
        {
            get { return mDesignerEventService; }
        }
        protected ISelectionService SelectionService
        {
            get { return mSelectionService; }
        }
        protected IExtendedUIService UIService
        {
            get { return mUIService; }
        }
        /// <summary>
        /// Created on first use, so an instance that never has a subscriber never allocates the
        /// list.
        /// </summary>
        protected EventHandlerList Events
        {
            get
            {
                if (mEvents is null)
                {
                    mEvents = new EventHandlerList();
                }
                return mEvents;
            }
        }
        /// <summary>
        /// Reads the setting only once. A missing or unparsable value leaves TryParse's false, and
        /// text such as "true" or "True" turns auto-minimize off.
        /// </summary>
        protected bool AutoMinimizeDisabled
        {
            get
            {
                bool disableAutoMinimize = false;
                if (!mDisableAutoMinimize.HasValue)
                {
                    string disableAutoMinimizeSetting = RaltaRix.AppSettings.GetValue(DISABLE_AUTO_MINIMIZE);
                    bool.TryParse(disableAutoMinimizeSetting, out disableAutoMinimize);
                    mDisableAutoMinimize = disableAutoMinimize;
                }
                return mDisableAutoMinimize.GetValueOrDefault(disableAutoMinimize);
            }
        }

        #region IInterrogationUIService members
        public bool Interrogating
        {
            get { return mInterrogating; }
        }
        public bool IsCreatingControls
        {
            get { return mIsCreatingControls; }
        }
        /// <summary>
        /// Gives an empty string while no options exist. The setter is ignored until
        /// StartInterrogation creates the options.
        /// </summary>
        public string SelectedMode
        {
            get
            {
                if (mInterrogationOptions is null)
                {
                    return string.Empty;
                }
                return mInterrogationOptions.SelectedMode;
            }
            set
            {
                if (mInterrogationOptions is not null)
                {
                    mInterrogationOptions.SelectedMode = value;
                }
            }
        }
        /// <summary>
        /// Gives a new empty array rather than null when no options exist.
        /// </summary>
        public string[] Modes
        {
            get
            {
                if (mInterrogationOptions is null)
                {
                    return new string[0];
                }
                return mInterrogationOptions.Modes;
            }
        }
        public bool ShowCreateGlobalWebPageOption
        {
            get
            {
                if (mInterrogationOptions is null)
                {
                    return false;
                }
                return mInterrogationOptions.ShowCreateGlobalWebPage;
            }
            set
            {
                if (mInterrogationOptions is not null)
                {
                    mInterrogationOptions.ShowCreateGlobalWebPage = value;
                }
            }
        }
        /// <summary>
        /// Without options this defaults to true, while ShowCreateGlobalWebPageOption defaults to
        /// false. CreateGlobalDocument below follows the same pattern.
        /// </summary>
        public bool CreateGlobalWebPage
        {
            get
            {
                if (mInterrogationOptions is null)
                {
                    return true;
                }
                return mInterrogationOptions.CreateGlobalWebPage;
            }
        }
        public bool ShowCreateGlobalDocumentOption
        {
            get
            {
                if (mInterrogationOptions is null)
                {
                    return false;
                }
                return mInterrogationOptions.ShowCreateGlobalDocument;
            }
            set
            {
                if (mInterrogationOptions is not null)
                {
                    mInterrogationOptions.ShowCreateGlobalDocument = value;
                }
            }
        }
        public bool CreateGlobalDocument
        {
            get
            {
                if (mInterrogationOptions is null)
                {
                    return true;
                }
                return mInterrogationOptions.CreateGlobalDocument;
            }
        }
        public bool Recording { get; set; }
        /// <summary>
        /// True from InitializeForm until CleanUpInterrogation or Dispose sets the form to null.
        /// </summary>
        public bool FormCreated
        {
            get { return mForm is not null; }
        }
        public string RevertToLegacyMatchRulesPrompt => "Disable X-ray for Control";
        #endregion

        public void AddMode(string mode)
        {
            mInterrogationOptions?.AddMode(mode);
        }

        public void RemoveMode(string mode)
        {
            mInterrogationOptions?.RemoveMode(mode);
        }

        void OnViewMatchRulesClick(object sender, RoutedEventArgs e)
        {
            RestoreStudio();
        }

        /// <summary>
        /// Brings the window captured at start back to the front.
        /// </summary>
        private void RestoreStudio()
        {
            User.SwitchToThisWindow(mStudioWindowHandle, true);
        }

        /// <summary>
        /// Returns early when the app setting turns auto-minimize off.
        /// </summary>
        private void MinimizeStudio()
        {
            if (AutoMinimizeDisabled)
            {
                return;
            }
            User.ShowWindow(mStudioWindowHandle, (int)ShowWindowCommand.SW_MINIMIZE);
        }

        /// <summary>
        /// Returns whether the adapter is running. If the adapter is already running, validation
        /// and the cancelable Starting event are skipped and Started is raised directly. A failed
        /// validation, a canceled Starting event or an adapter that does not come up raises
        /// InterrogationFailed, which disposes the form that was just created.
        /// </summary>
        public virtual bool StartInterrogation(bool showForm, bool showErrors)
        {
            // Captured before any form is shown, so RestoreStudio later returns to the window the
            // user started from.
            mStudioWindowHandle = User.GetForegroundWindow();
            if (mInterrogationOptions is null)
            {
                mInterrogationOptions = new InterrogationOptions();
            }
            if (mForm is null && showForm)
            {
                InitializeForm();
            }
            try
            {
                bool running = mAdapter.IsRunning;
                if (!running)
                {
                    //ValidateConfiguration can make modifications to UI showing properties. 
                    //It must be called on UI thread
                    string configMessage;
                    bool isValid = mAdapter.ValidateConfiguration(out configMessage);
                    // A validation message is shown as information when the configuration is valid
                    // and as an error when it is not; an empty message shows nothing.
                    if (!string.IsNullOrEmpty(configMessage))
                    {
                        if (isValid)
                        {
                            UIService.ShowMessage(configMessage);
                        }
                        else
                        {
                            UIService.ShowError(configMessage);
                        }
                    }
                    if (isValid)
                    {
                        mAdapter.RecordingEnabled = Recording;
                        CancelEventArgs ce = new CancelEventArgs();
                        // Starting handlers can set Cancel to keep the adapter from starting;
                        // running then stays false and the failure path follows.
                        OnInterrogationStarting(ce);
                        if (!ce.Cancel)
                        {
                            mAdapter.Start();
                            // Read again because Start does not tell the caller whether the
                            // adapter actually came up.
                            running = mAdapter.IsRunning;
                        }
                    }
                }
                if (running)
                {
                    OnInterrogationStarted(EventArgs.Empty);
                    // While recording, the form stays hidden even when showForm is true.
                    if (!Recording)
                    {
                        if (showForm)
                        {
                            ShowForm();
                        }
                    }
                }
                else
                {
                    OnInterrogationFailed(EventArgs.Empty);
                }
                return running;
            }
            catch (Exception ex)
            {
                OnInterrogationFailed(EventArgs.Empty);
                if (ex is ProcessStartTimeoutException)
                {
                    UIService.ShowMessage(ex.Message);
                }
                else if (IsServiceNotAvailableException(ex))
                {
                    UIService.ShowMessage($"An error occurred while communicating with the {TORROVIO_SERVICE_NAME}.  Verify that the service is running.");
                }
                else
                {
                    UIService.ShowError(ex);
                }
                return false;
            }
        }

        /// <summary>
        /// Returns true when nothing was interrogating or when the stop completed. The flags are
        /// cleared before Stop, so if the adapter raises Stopped during Stop, OnStopped sees false
        /// and does not call this method again.
        /// </summary>
        public virtual bool StopInterrogation()
        {
            bool stopped = !mInterrogating;
            bool wasInterrogating = mInterrogating;
            mInterrogating = false;
            Recording = false;
            if (wasInterrogating)
            {
                mAdapter.Stop();
                OnInterrogationStopped(EventArgs.Empty);
                stopped = true;
            }
            // The start window is restored on every stop, including when nothing was running,
            // unless auto-minimize is turned off.
            if (!AutoMinimizeDisabled)
            {
                RestoreStudio();
            }
            return stopped;
        }

        /// <summary>
        /// Hands the work to the site's Windows control interrogator. When that service is absent
        /// it reports no component and returns false.
        /// </summary>
        public bool TryGetOrCreateControl(CreateControlArgs args, out ComponentIdentity compId, out bool compNewlyCreated)
        {
            IWindowsControlInterrogator InterrogatorService =
                mAdapter.Site.GetService<IWindowsControlInterrogator>(false);
            
            if (InterrogatorService is null)
            {
                compId = null;
                compNewlyCreated = false;
                return false;
            }
            return InterrogatorService.TryGetOrCreateControl(args, out compId, out compNewlyCreated);
        }

        /// <summary>
        /// Throws for a null or empty identity. It returns without a highlight when the indexed
        /// instance is not a MatchControl, has no Target, or has no interrogation designer.
        /// </summary>
        public void FlashHighlightControl(ComponentIdentity compId)
        {
            if (ComponentIdentity.IsNullOrEmpty(compId))
            {
                throw new ArgumentNullException(nameof(compId));
            }
            IComponentIndexService componentIndexService = mAdapter.Site.GetService<IComponentIndexService>(true);
            MatchControl controlToHighlight = componentIndexService.GetInstance(compId) as MatchControl;
            if(controlToHighlight?.Target is null)
            {
                return;
            }

            ITargetDesignerContainer designerContainer = mAdapter.Site.GetService(typeof(ITargetDesignerContainer)) as ITargetDesignerContainer;
            IInterrogationTargetDesigner targetDesigner = designerContainer.GetDesigner(controlToHighlight.Target) as IInterrogationTargetDesigner;
            if (targetDesigner is null)
            {
                return;
            }

            targetDesigner.FlashHighlight();
        }

        /// <summary>
        /// Hands off to the suspend manager. The manager then raises the suspend and resume events
        /// handled below, which flip mInterrogationSuspended and update the form.
        /// </summary>
        public ISuspendResumer SuspendInterrogation(string title, bool allowInterrogation, bool allowSuspendDelay)
        {
            
            return mSuspendManager.Suspend(title, allowInterrogation, allowSuspendDelay);     
        }

        /// <summary>
        /// Returns false only when the user declines the confirmation. The revert is queued with
        /// BeginInvoke on the form's dispatcher, so it runs after this method returns true. With no
        /// form the call still returns true, and a control that is not a MatchControl is passed on
        /// as null.
        /// </summary>
        public bool RevertToLegacyMatchRules(IControlBase control)
        {

            var messageService = mAdapter.Site.GetService<Torrovio.Shared.IMessageService>(false);

            if (messageService is not null)
            {
                if (!messageService.ShowMessageConfirmation(CONVERT_TO_LEGACY_WARNING))
                {
                    return false;
                }
            }

            MatchControl matchControl = control as MatchControl;
            mForm?.Dispatcher.BeginInvoke(() =>
            {
                mForm.RevertToLegacyMatchRules(matchControl);
            });

            return true;
        }
        
        /// <summary>
        /// Example: "0" or "-5" fails the positive check and "abc" fails parsing, so each returns
        /// defaultValue; "150" returns 150. Adapters without advanced configuration always get the
        /// default.
        /// </summary>
        private int GetDelayFromAdvancedConfiguration(string configName, int defaultValue)
        {
            string methodName = nameof(GetDelayFromAdvancedConfiguration);

            IAdvancedConfigAdapter advancedConfigAdapter = mAdapter as IAdvancedConfigAdapter;
            if (advancedConfigAdapter is null)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, $"{CLASS_NAME}.{methodName} : This adapter does not have an advanced configuration file." +
                    $"Cannot read properties.");
                return defaultValue;
            }

            string configValue = advancedConfigAdapter.GetAdvancedConfigOption(configName, false);

            // Only an empty string is traced as blank; a null value returns the default on the
            // next check without a trace.
            if (configValue == string.Empty)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, $"{CLASS_NAME}.{methodName} : AdvancedConfiguration property: '{configName}' is blank.");
            }

            if (string.IsNullOrEmpty(configValue))
            {
                return defaultValue;
            }

            int configValueInt = -1;
            if (!int.TryParse(configValue, out configValueInt))
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, $"{CLASS_NAME}.{methodName} : AdvancedConfiguration property: '{configName}' is not a valid number. ({configValue})");
                return defaultValue;
            }

            if (configValueInt < 1)
            {
                Diagnostic.TraceError(TraceCategory.ADAPTERS, $"{CLASS_NAME}.{methodName} : AdvancedConfiguration property: '{configName}' must be a positive number.");
                return defaultValue;
            }

            Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, $"{CLASS_NAME}.{methodName} : AdvancedConfiguration property: '{configName}' is: {configValueInt}");

            return configValueInt;
        }

        /// <summary>
        /// May be raised off the UI thread. The flag is set at once so a release is ignored right
        /// away, while the form update is queued on its dispatcher.
        /// </summary>
        private void OnSuspendInterrogationEvent(string title, bool allowInterrogation)
        {
            mInterrogationSuspended = true;

            mForm?.Dispatcher.BeginInvoke(() =>
            {
                mForm.SuspendInterrogation(title, allowInterrogation);
            });
        }

        private void OnResumeInterrogationEvent(object sender, EventArgs e)
        {
            mInterrogationSuspended = false;

            mForm?.Dispatcher.BeginInvoke(() =>
            {
                mForm.ResumeInterrogation();
            });
        }

        /// <summary>
        /// Calls itself again through the dispatcher when it runs off the UI thread. Only a visible
        /// form has its errors cleared and is hidden, so repeated calls are harmless.
        /// </summary>
        protected virtual void HideForm()
        {
            if (mForm is not null && !mForm.IsDisposed)
            {
                if (mForm.InvokeRequired)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(HideForm);
                    return;
                }

                if (mForm.Visibility == Visibility.Visible)
                {
                    ClearErrors();
                    mForm.Hide();
                    mForm.Visibility = Visibility.Hidden;
                    mForm.Cursor = null;
                }
            }
        }

        /// <summary>
        /// Creates the form if needed. Resetting options and populating happen only on a change
        /// from not visible to visible, and the location is saved right away so later moves start
        /// from the shown position.
        /// </summary>
        protected virtual void ShowForm()
        {
            if (mForm is null)
            {
                InitializeForm();
            }

            if (!mForm.IsDisposed)
            {
                if (mForm.InvokeRequired)
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(ShowForm);
                    return;
                }
                if (mForm.Visibility != Visibility.Visible)
                {
                    mForm.ResetFormOptions();
                    mForm.PopulateAndShow();
                    mForm.Visibility = Visibility.Visible;
                    //When we open the form, we always save the location information, so we don't shuffle the form around later.
                    mInterrogationFormSettingsService.SetFormInformation(new FormInformation(mForm));
                }
            }
        }

        /// <summary>
        /// All four events are stored in the shared EventHandlerList under their static keys, and
        /// the OnInterrogation methods read them back by key.
        /// </summary>
        public event CancelEventHandler InterrogationStarting
        {
            add { this.Events.AddHandler(mInterrogationStartingEvent, value); }
            remove { this.Events.RemoveHandler(mInterrogationStartingEvent, value); }
        }
        public event EventHandler InterrogationStarted
        {
            add { this.Events.AddHandler(mInterrogationStartedEvent, value); }
            remove { this.Events.RemoveHandler(mInterrogationStartedEvent, value); }
        }
        public event EventHandler InterrogationStopped
        {
            add { this.Events.AddHandler(mInterrogationStoppedEvent, value); }
            remove { this.Events.RemoveHandler(mInterrogationStoppedEvent, value); }
        }
        public event EventHandler InterrogationFailed
        {
            add { this.Events.AddHandler(mInterrogationFailedEvent, value); }
            remove { this.Events.RemoveHandler(mInterrogationFailedEvent, value); }
        }

        /// <summary>
        /// False when no form exists.
        /// </summary>
        public bool IsVisible => mForm?.Visibility == Visibility.Visible;

        /// <summary>
        /// Raised from the form's IsVisibleChanged handler.
        /// </summary>
        public event EventHandler VisibilityChanged;


        public void RefreshFormTarget()
        {
            mForm?.RefreshFormTarget();
        }
        public void RefreshForm()
        {
            mForm?.RefreshForm();
        }
        public void SelectComponent(IComponent component)
        {
            mForm?.SelectComponent(component);
        }
        /// <summary>
        /// The form is made the dialog owner only for this call. The finally block always resets
        /// ForcedOwner, even if the dialog throws, so later dialogs from other callers are not
        /// owned by the interrogation form. The overloads below follow the same pattern.
        /// </summary>
        public DialogResult ShowMessage(string message, string caption, MessageBoxButtons buttons)
        {
            try
            {
                UIService.ForcedOwner = mForm;
                return UIService.ShowMessage(message, caption, buttons);
            }
            finally
            {
                UIService.ForcedOwner = null;
            }
        }

        public void ShowMessage(string message, string caption)
        {
            try
            {
                UIService.ForcedOwner = mForm;
                UIService.ShowMessage(message, caption);
            }
            finally
            {
                UIService.ForcedOwner = null;
            }
        }

        public void ShowMessage(string message)
        {
            try
            {
                UIService.ForcedOwner = mForm;
                UIService.ShowMessage(message);
            }
            finally
            {
                UIService.ForcedOwner = null;
            }
        }

        public void ShowError(string message)
        {
            try
            {
                UIService.ForcedOwner = mForm;
                UIService.ShowError(message);
            }
            finally
            {
                UIService.ForcedOwner = null;
            }
        }
        public DialogResult ShowDialog(System.Windows.Forms.Form form)
        {
            try
            {
                UIService.ForcedOwner = mForm;
                return UIService.ShowDialog(form);
            }
            finally
            {
                UIService.ForcedOwner = null;
            }
        }
        /// <summary>
        /// Opens the menu at the current screen cursor position; this requires a form to exist.
        /// </summary>
        public void ShowContextMenu(System.Windows.Forms.ContextMenuStrip menu)
        {
            POINT cursorLocation;
            User.GetCursorPos(out cursorLocation);
            mForm.ShowContextMenu(menu, cursorLocation.x, cursorLocation.y);
        }

        /// <summary>
        /// Acts only while the adapter is running and the form is visible. It records the
        /// visibility that Hide leaves behind, which OnActiveDesignerChanged later restores.
        /// </summary>
        public void HideInterrogator()
        {
            if (mForm == null)
            {
                return;
            }

            if (!mForm.IsDisposed)
            {
                if (mForm.InvokeRequired)
                {
                    mForm.Dispatcher.Invoke(HideInterrogator);
                    return;
                }

                if (mAdapter.IsRunning && mForm.Visibility == Visibility.Visible)
                {
                    mForm.Hide();
                    mOldVisibility = mForm.Visibility;
                }

            }
        }
        /// <summary>
        /// Creates the form if needed. It shows the form only while the adapter is running and the
        /// form is not already visible, then records the resulting visibility.
        /// </summary>
        public void ShowInterrogator()
        {
            if (mForm is null)
            {
                this.InitializeForm();
            }
            if (!mForm.IsDisposed)
            {
                if (mForm.InvokeRequired)
                {
                   mForm.Dispatcher.Invoke(ShowInterrogator);
                    return;
                }
                if (mAdapter.IsRunning && mForm.Visibility != Visibility.Visible)
                {
                    mForm.PopulateAndShow();
                    mOldVisibility = mForm.Visibility;
                }
            }
        }
        
        /// <summary>
        /// Runs on designer switches and does nothing unless the adapter is running, a new designer
        /// exists and the form exists. Switching to this adapter restores the recorded visibility,
        /// switching to another adapter records the visibility and hides the form, and switching to
        /// any other designer just hides it.
        /// </summary>
        protected virtual void OnActiveDesignerChanged(object sender, ActiveDesignerEventArgs e)
        {

            // If the service is not running, then just return
            if (!mAdapter.IsRunning || e.NewDesigner is null || mForm is null)
            {
                return;
            }

            IComponent newRootComponent = e.NewDesigner.RootComponent;

            // If the new designer that is being displayed is our adapter
            // make sure the interrogation form is showing
            if (newRootComponent == mAdapter)
            {
                // PopulateAndShow runs only when the form was recorded as visible; otherwise the
                // recorded hidden state is applied again.
                ExecuteOnUiThread(() =>
                {
                    if (mOldVisibility == Visibility.Visible)
                    {
                        mForm.PopulateAndShow();
                    }
                    mForm.Visibility = mOldVisibility;
                });
                return;
            }

            // If we are switching to a different adapter, let us hide the form
            if (newRootComponent is IAdapter && newRootComponent != mAdapter)
            {
                ExecuteOnUiThread(() =>
                {
                    if (mForm.Visibility == Visibility.Visible)
                    {
                        mOldVisibility = mForm.Visibility;
                        mForm.Hide();
                    }
                });
            }
            else
            {
                ExecuteOnUiThread(() =>
                {
                    // Otherwise, let's just hide the form for now.
                    mForm.Hide();
                });
                
            }
        }

        /// <summary>
        /// Runs the action synchronously: it is dispatched only when the caller is off the form's
        /// thread.
        /// </summary>
        private void ExecuteOnUiThread(Action action)
        {
            if (mForm.InvokeRequired)
            {
                mForm.Dispatcher.Invoke(action);
            }
            else
            {
                action();
            }
        }
        
        /// <summary>
        /// Stops the session only if one is active, which also keeps StopInterrogation's own Stop
        /// call from looping back here.
        /// </summary>
        protected virtual void OnStopped(object sender, EventArgs e)
        {
            if (mInterrogating)
            {
                this.StopInterrogation();
            }
        }
        /// <summary>
        /// When the delayed checkbox is checked, the click starts a countdown instead of a drag.
        /// Otherwise the mouse is captured so moves outside the image still reach OnMouseMove, and
        /// the previous designer is dropped.
        /// </summary>
        protected virtual void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (mForm.DelayedInterrogationCheckbox.IsChecked.GetValueOrDefault())
            {
                this.InterrogatorDelay_MouseDown();
                return;
            }

            mForm.InterrogationTargetImage.CaptureMouse();
            mForm.InterrogationTargetImage.Cursor = mForm.InterrogationCursor;
            mCurrentDesigner = null;
            PrepForInterrogation();
        }

        /// <summary>
        /// Only the two registered modes need preparation; any other mode goes straight to
        /// hovering.
        /// </summary>
        private void PrepForInterrogation()
        {
            switch (SelectedMode)
            {
                case DEBUG_MATCHING_MODE:
                    mForm.SynchronizeWithObjectExplorer();
                    break;
                case REPLACE_CONTROL_MODE:
                    mForm.OverrideSelectedControl();
                    break;
            }
        }

        /// <summary>
        /// The lock makes checking and setting the active flag a single step, so rapid repeated
        /// clicks start only one countdown thread.
        /// </summary>
        void InterrogatorDelay_MouseDown()
        {
            lock (mThreadLock)
            {
                if (mDelayedInterrogationActive)
                {
                    return;
                }
                mDelayedInterrogationActive = true;
            }

            mStartDelayTime = DateTime.Now;
            mCurrentDesigner = null;
            // The target image is collapsed during the countdown and shown again by
            // EndDelayedInterrogation.
            mForm.InterrogationTargetImage.Visibility = Visibility.Collapsed;
            mForm.DelayTimeText = mForm.DelayedInterrogationTime.ToString();
            PrepForInterrogation();

            // Each tick the thread reads the cursor, then queues a countdown update and a hover on
            // the UI thread, sleeping DEFAULT_DELAY ms in between. When the remaining time reaches
            // zero it queues the final hover, interrogation and cleanup, and leaves the loop.
            mDelayedInterrogationThread = new Thread(() =>
            {
                while (mForm is not null &&  !mForm.IsDisposed)
                {
                    POINT screenCursor;
                    User.GetCursorPos(out screenCursor);

                    try
                    {
                        // Whole seconds, truncated and clamped at zero. Example: a 5-second delay
                        // after 3.4 s gives (int)1.6 = 1, and after 5.05 s gives max(-0.05, 0) =
                        // 0, which triggers the final interrogation.
                        int remainingTime = (int)Math.Max(mForm.DelayedInterrogationTime - (DateTime.Now - mStartDelayTime).TotalSeconds, 0);

                        if (remainingTime > 0)
                        {
                            mForm.Dispatcher.BeginInvoke(() =>
                            {
                                mForm.DelayTimeText = remainingTime.ToString();
                                MouseMove(new System.Drawing.Point(screenCursor.x, screenCursor.y));
                            });
                        }
                        else
                        {
                            mForm.Dispatcher.BeginInvoke(() =>
                            {
                                // Held on the UI thread so unchecking the checkbox cannot
                                // interleave with the final interrogate-and-reset sequence.
                                lock (mThreadLock)
                                {
                                    mForm.DelayTimeText = remainingTime.ToString();
                                    MouseMove(new System.Drawing.Point(screenCursor.x, screenCursor.y));
                                    InterrogateCurrentTarget();
                                    EndDelayedInterrogation();
                                }
                            });

                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // The form is read once into a local, because CleanUpInterrogation can set
                        // the field to null at any moment. Errors are only published when the form
                        // is gone; otherwise they are shown on its thread, and the loop keeps
                        // going either way.
                        InterrogationForm form = mForm;
                        if (form is null || form.IsDisposed)
                        {
                            Diagnostic.PublishException(ex, null);
                        }
                        else
                        {
                            form.Dispatcher.BeginInvoke(() => HandleInterrogationException(ex));
                        }
                    }
                    Thread.Sleep(DEFAULT_DELAY);
                }
                // A normal finish clears the flag through EndDelayedInterrogation on the UI
                // thread. This branch only covers a loop that ended because the form was disposed.
                lock (mThreadLock)
                {
                    if (mForm is null || mForm.IsDisposed)
                    {
                        mDelayedInterrogationActive = false;
                    }
                }
            });
            mDelayedInterrogationThread.Start();
        }

        /// <summary>
        /// Takes the same lock as the countdown so the reset cannot overlap the final
        /// interrogation.
        /// </summary>
        private void DelayedInterrogationCheckbox_Unchecked(object sender, RoutedEventArgs e)
        {
            lock (mThreadLock)
            {
                EndDelayedInterrogation();
            }
        }

        /// <summary>
        /// Callers hold mThreadLock; the method must run on the form's thread because it changes
        /// the image's visibility.
        /// </summary>
        private void EndDelayedInterrogation()
        {
            mForm.InterrogationTargetImage.Visibility = Visibility.Visible;
            mDelayedInterrogationActive = false;
        }

        /// <summary>
        /// Acts only during a captured drag. It converts the position relative to the element into
        /// screen pixels, truncating fractions, before hit-testing.
        /// </summary>
        protected virtual void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (mForm.InterrogationTargetImage.IsMouseCaptured)
            {
                try
                {
                    Point point = mForm.InterrogationTargetImage.PointToScreen(e.GetPosition(sender as IInputElement));
                    System.Drawing.Point cursorLocation = new System.Drawing.Point((int)point.X, (int)point.Y);
                    this.MouseMove(cursorLocation);
                }
                catch (Exception ex)
                {
                    HandleInterrogationException(ex);
                }

            }
        }

        /// <summary>
        /// Tracks hover changes. Example: moving from designer A to B calls A.OnMouseLeave and then
        /// B.OnMouseEnter; moving onto empty space calls only A.OnMouseLeave; staying on A calls
        /// nothing.
        /// </summary>
        private void MouseMove(System.Drawing.Point point)
        {
            try
            {
                IInterrogationTargetProvider provider = mProvider;

                IInterrogationTargetDesigner designer = provider.GetDesignerAtPoint(point, SelectedMode);

                if (mCurrentDesigner is not null && mCurrentDesigner != designer)
                {
                    mCurrentDesigner.OnMouseLeave(SelectedMode);
                    mCurrentDesigner = null;
                }

                if (designer is not null && mCurrentDesigner != designer)
                {
                    designer.OnMouseEnter(SelectedMode);
                    mCurrentDesigner = designer;
                }
            }
            catch(Exception ex)
            {
                HandleInterrogationException(ex);
            }
        }

        /// <summary>
        /// Capture is released before interrogating, so a dialog opened by the designer gets normal
        /// mouse input.
        /// </summary>
        protected virtual void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
            mForm.InterrogationTargetImage.Cursor = null;
            mForm.InterrogationTargetImage.ReleaseMouseCapture();
            InterrogateCurrentTarget();
        }

        /// <summary>
        /// While interrogating, it sets IsCreatingControls, suspends form rendering and turns off
        /// property polling. The finally block restores all three even on failure, putting back the
        /// polling state saved earlier. The time is logged in seconds, for example 1534 ms becomes
        /// 1.534.
        /// </summary>
        private void InterrogateCurrentTarget()
        {
            string methodName = $"{CLASS_NAME}.{nameof(InterrogateCurrentTarget)}";
            Stopwatch stopWatch = new Stopwatch();
            //Maintain a list of form previous states
            bool previousPropertyPolling = false;
            try
            {
                mIsCreatingControls = true;

                mForm.SuspendRendering();
                mForm.SetPropertyPolling(false, out previousPropertyPolling);

                //Start timer for eventual logging purposes
                stopWatch.Start();
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, mAdapter, $"{methodName}: Started interrogating controls for adapter.");
                InterrogateCurrentTargetInternal();
            }
            finally
            {
                mIsCreatingControls = false;
                mForm.ResumeRendering();
                mForm.SetPropertyPolling(previousPropertyPolling, out previousPropertyPolling);

                stopWatch.Stop();
                var logMessage = $"Interrogation took {stopWatch.ElapsedMilliseconds / 1000.0} seconds";
                Diagnostic.TraceVerbose(TraceCategory.ADAPTERS, mAdapter, $"{methodName}: Finished interrogating controls for adapter. {logMessage}.");
            }
        }
        
        /// <summary>
        /// Does nothing without a hovered designer. The finally block always clears
        /// mCurrentDesigner, including on suspension or error, so each gesture starts fresh.
        /// </summary>
        private void InterrogateCurrentTargetInternal()
        {
            if (mCurrentDesigner is null)
            {
                return;
            }
            try
            {
                // The comparison is true only when a Target exists and its type lacks the
                // translator attribute; a null Target gives null, which is not equal to false, so
                // the swap is skipped.
                if (mCurrentDesigner.Target?.GetType().GetAttributes<Adapters.ExpressTranslators.ExpressTranslatorAttribute>(true).Any() == false)
                {
                    mCurrentDesigner = ExpressTargetDesignerHelper.LoadExpressTranslatorFromStore(mCurrentDesigner, mAdapter);
                }

                // Checked after the designer swap, so a suspended release still loads the
                // translator but calls nothing on it.
                if (mInterrogationSuspended)
                {
                    Diagnostic.TraceInfo(TraceCategory.ADAPTERS,
                        $"{CLASS_NAME}.{nameof(OnMouseUp)}: Adapter: {mAdapter.Name} is currently in a rematch cycle, Interrogation suspended.");

                    return;
                }

                switch (SelectedMode)
                {
                    case DEBUG_MATCHING_MODE:
                        // In debug-matching mode the start window is brought forward before the
                        // designer handles the release.
                        RestoreStudio();
                        mCurrentDesigner.OnMouseUp(SelectedMode);
                        break;
                    case REPLACE_CONTROL_MODE:
                        // The override is always ended, even if OnMouseUp throws, so the form does
                        // not stay in replace mode.
                        try
                        {
                            mCurrentDesigner.OnMouseUp(SelectedMode);
                        }
                        finally
                        {
                            mForm.EndSelectedControlOverride();
                        }
                        break;
                    default:
                        mCurrentDesigner.OnMouseUp(SelectedMode);
                        break;
                }
            }
            catch (Exception ex)
            {
                HandleInterrogationException(ex);
            }
            finally
            {
                mCurrentDesigner = null;
            }
        }
        
        /// <summary>
        /// The window is never really closed here. Canceling the close and stopping lets
        /// CleanUpInterrogation hide the form and dispose it on its dispatcher.
        /// </summary>
        protected virtual void OnFormClosing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            this.StopInterrogation();
        }

        /// <summary>
        /// Saves the position on every move so the next InitializeForm reopens the form where it
        /// was left.
        /// </summary>
        private void OnFormMoved(object sender, EventArgs e)
        {
            //Save off the window state so it can be restored later
            mInterrogationFormSettingsService.SetFormInformation(new FormInformation(mForm));
        }
        private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            VisibilityChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Detaches from the adapter, the designer event service and the suspend manager, and
        /// disposes the form. The options are cleared only when a form existed.
        /// </summary>
        public void Dispose()
        {
            if (mAdapter is not null)
            {
                mAdapter.Stopped -= OnStopped;
                mAdapter = null;
            }
            if (mDesignerEventService is not null)
            {
                mDesignerEventService.ActiveDesignerChanged -= OnActiveDesignerChanged;
                mDesignerEventService = null;
            }
            if (mSuspendManager is not null)
            {
                mSuspendManager.SuspendInterrogationEvent -= OnSuspendInterrogationEvent;
                mSuspendManager.ResumeInterrogationEvent -= OnResumeInterrogationEvent;
                mSuspendManager.Dispose();
                mSuspendManager = null;
            }
            if (mForm is not null)
            {
                mForm.Closing -= OnFormClosing;
                mForm.IsVisibleChanged -= OnIsVisibleChanged;
                
               mForm.Dispose();
               mForm = null;

                 mInterrogationOptions = null;
            }
            //Frees up memory.  Just sets the reference to NULL.
            mDesignerEventService = null;
            mSelectionService = null;
            mUIService = null;

        }

        /// <summary>
        /// Handlers receive the same CancelEventArgs, so StartInterrogation sees any Cancel they
        /// set.
        /// </summary>
        protected virtual void OnInterrogationStarting(CancelEventArgs e)
        {
            CancelEventHandler ev = this.Events[mInterrogationStartingEvent] as CancelEventHandler;
            if (ev is not null)
            {
                ev(this, e);
            }
        }
        protected virtual void OnInterrogationStarted(EventArgs e)
        {
            // Set before the handlers run, so they already see Interrogating as true.
            mInterrogating = true;
            EventHandler ev = this.Events[mInterrogationStartedEvent] as EventHandler;
            if (ev is not null)
            {
                ev(this, e);
            }
        }
        protected virtual void OnInterrogationStopped(EventArgs e)
        {
            // Cleanup runs before the handlers, so Stopped and Failed subscribers already see no
            // form and no options.
            CleanUpInterrogation();
            EventHandler ev = this.Events[mInterrogationStoppedEvent] as EventHandler;
            if (ev is not null)
            {
                ev(this, e);
            }
        }
        protected virtual void OnInterrogationFailed(EventArgs e)
        {
            CleanUpInterrogation();
            EventHandler ev = this.Events[mInterrogationFailedEvent] as EventHandler;
            if (ev is not null)
            {
                ev(this, e);
            }
        }

        /// <summary>
        /// The form and options fields are set to null right away so a new start builds new ones,
        /// while the old window is disposed later with BeginInvoke on its own dispatcher. Its
        /// Closing handler is removed first so closing during teardown does not route back into
        /// StopInterrogation.
        /// </summary>
        private void CleanUpInterrogation()
        {
            HideForm();
            mInterrogating = false;
            Recording = false;

            if (mForm is not null)
            {
                InterrogationForm localMForm = mForm;
                InterrogationOptions localOptions = mInterrogationOptions;

                mForm = null;
                mInterrogationOptions = null;

                localMForm.Closing -= OnFormClosing;

                //Must be called on UI thread
                localMForm.Dispatcher.BeginInvoke(() =>
                {
                    localMForm.Dispose();
                });
            }

        }

        /// <summary>
        /// Publishes the full exception but shows only its first inner exception when one exists.
        /// It then ends any drag by clearing the cursor and capture and dropping the hovered
        /// designer.
        /// </summary>
        private void HandleInterrogationException(Exception ex)
        {
            Diagnostic.PublishException(ex, null);
            Exception displayException = ex;
            if (ex.InnerException is not null)
            {
                displayException = ex.InnerException;
            }
            UIService.ShowError(displayException, "An error occurred while performing interrogation:");
            if (mForm is not null)
            {
                mForm.InterrogationTargetImage.Cursor = null;
                mForm.InterrogationTargetImage.ReleaseMouseCapture();
            }
            mCurrentDesigner = null;
        }

        /// <summary>
        /// True for a private-memory allocation failure, or for an unavailable service whose
        /// ServiceType is IDriverEventServiceEx or assignable to it. Any other unavailable service,
        /// or any other exception type, gives false.
        /// </summary>
        private bool IsServiceNotAvailableException(Exception ex)
        {
            bool isNotificationServiceException = false;
            if (ex is Torrovio.Exceptions.PrivateMemoryAllocationException)
            {
                isNotificationServiceException = true;
            }
            else if (ex is ServiceNotAvailableException)
            {
                ServiceNotAvailableException exception = ex as ServiceNotAvailableException;
                isNotificationServiceException = typeof(IDriverEventServiceEx).IsAssignableFrom(exception.ServiceType);
            }

            return isNotificationServiceException;
        }

        public void SetError(IControl control, string error)
        {
            // If we are unable to invoke the UI element
            // we will get an exception. We want to display the UI elements
            // only if the Winform us alive.
            if (mForm == null)
            {
                return;
            }

            // Off the UI thread the call is sent synchronously to AddError. On the UI thread the
            // error list is cleared first, so only this error remains.
            if (mForm.InvokeRequired)
            {
                mForm.Dispatcher.Invoke(new AddErrorDelegate(this.AddError), control, error);
            }
            else
            {
                mForm.ErrorsList.Items.Clear();
                AddError(control, error);
            }
        }

        /// <summary>
        /// Calls itself again through the form's dispatcher when it runs off the UI thread. Without
        /// a form, errors are dropped.
        /// </summary>
        public void AddError(IControl control, string error)
        {

            if (mForm == null)
            {
                return;
            }

            if (mForm.InvokeRequired)
            {
                mForm.Dispatcher.Invoke(new AddErrorDelegate(this.AddError), control, error);
            }
            else
            {
                mForm.AddError(control, error);
            }
        }
        
        /// <summary>
        /// Lets Dispatcher.Invoke pass the control and message to AddError.
        /// </summary>
        private delegate void AddErrorDelegate(IControl control, string error);
        

        /// <summary>
        /// Requires a form; callers reach it only from form events or HideForm's non-null check.
        /// </summary>
        private void ClearErrors()
        {
            mForm.ClearErrors();
        }

        private void OnClearErrorsClick(object sender, RoutedEventArgs e)
        {
            ClearErrors();
        }

        /// <summary>
        /// Selects the control behind the double-clicked error in the designer. It does nothing
        /// without a selection service or a selected item, or when the item is not a
        /// ControlCreationError.
        /// </summary>
        private void OnErrorsDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (mSelectionService is null)
            {
                return;
            }

            if (mForm.ErrorsList.SelectedIndex > -1)
            {
                ControlCreationError cce =
                    mForm.ErrorsList.Items[mForm.ErrorsList.SelectedIndex] as ControlCreationError;
                if (cce is not null)
                {
                    mSelectionService.SetSelectedComponents(new IComponent[] { cce.Control });
                }
            }
        }
    }
}
