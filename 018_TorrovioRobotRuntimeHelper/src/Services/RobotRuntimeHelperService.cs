using RaltaRix.Automation;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using RaltaRix.RobotInspector;
using RaltaRix.Solution;
using RaltaRix.Utils.Extensions;
using Torrovio.Core.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using Torrovio.RobotRuntimeHelper.Models;
using Torrovio.RobotRuntimeHelper.UI.Windows;
using Torrovio.Shared;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Forms = System.Windows.Forms;

namespace Torrovio.RobotRuntimeHelper.Services
{
    /// <summary>
    /// Registered as a single shared instance, in production containers only.
    /// </summary>
    [Service(typeof(IRobotRuntimeHelperService), Torrovio.RaltaRix.ServiceType.Singleton, SupportedContainers.Production)]
    public class RobotRuntimeHelperService : IRobotRuntimeHelperService, IDisposable
    {
        #region Constructors

        public RobotRuntimeHelperService(
            IDIProvider dIProvider,
            IRuntimeEvents runtimeEvents,
            IComponentIndexService componentIndexService,
            IProjectContentService projectContentService,
            IScopedAutomationHelper scopedAutomationHelper)
        {
            // Assign local variables
            mDIProvider = dIProvider;
            mRuntimeEvents = runtimeEvents;
            mComponentIndexService = componentIndexService;
            mProjectContentService = projectContentService;
            mScopedAutomationHelper = scopedAutomationHelper;

            // Logging
            mLogging = Diagnostic.LogLevels.ContainsKey(LOG_CATEGORY);
        }

        #endregion Constructors

        #region Disposable

        /// <summary>
        /// Closing the form ends its message loop on the UI thread, after which TestHarnessProc
        /// disposes it. The thread, the lists and the flag are reset so the next show starts the helper
        /// again and rediscovers the project.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (mHostForm != null)
                {
                    // Invoke the form closing in the UI-thread.
                    Forms.Form form = mHostForm;
                    // Invoke runs Close on the form's own thread and blocks until it is done. The
                    // lambda captures a local rather than the field, which is cleared just below.
                    mHostForm.Invoke(new Action(() =>
                    {
                        form.Close();
                    }));

                    mHostForm = null;
                    mWindow = null;
                    mFormThread = null;
                }

                // Dereferencing other instances
                Adapters.Clear();
                Automations.Clear();
                mInitialized = false;
            }
            catch (ThreadAbortException)
            {
                TraceVerbose("TestHarness thread is aborted.");
            }
            catch (Exception ex)
            {
                PublishException(ex);
            }
        }

        #endregion Disposable

        #region IRobotHelperService Interface Methods

        /// <summary>
        /// Method to make Robot RuntimeHelper form visible.
        /// </summary>
        public void ShowForm()
        {
            if(!VerifyCanRun())
            {
                return;
            }

            // Show and hide are serialized so two callers can't both see no UI thread and each
            // start one.
            lock (mFormLock)
            {
                ShowRobotRuntimeHelper();
            }
        }

        /// <summary>
        /// Method to make Robot RuntimeHelper form hidden.
        /// </summary>
        public void HideForm()
        {
            if (!VerifyCanRun())
            {
                return;
            }

            lock (mFormLock)
            {
                HideTestHarness();
            }
        }

        #endregion IRobotHelperService Interface Methods

        internal List<AutomationItemModel> Automations { get; set; } = new List<AutomationItemModel>();

        internal List<IDesignComponent> Adapters { get; private set; } = new List<IDesignComponent>();

        #region Internal Methods

        /// <summary>
        /// Method to pubish the Exception.
        /// </summary>
        /// <param name="ex">Exception</param>
        internal void PublishException(Exception ex)
        {
            if (mLogging)
            {
                Diagnostic.PublishException(ex);
            }
        }

        /// <summary>
        /// Gets the automator of the automation that has the given name.
        /// </summary>
        /// <param name="automationame">Name of the Automation to search.</param>
        internal Automator GetAutomation(string automationame)
        {
            TraceVerbose($"GetAutomation started execution, Automation: {automationame}");

            // Returns the first exact, case-sensitive name match in discovery order; null means no
            // match.
            foreach(AutomationItemModel automation in  Automations )
            {
                if( automation.Name == automationame )
                {
                    TraceVerbose($"GetAutomation completed execution, Automation Returned: {automation.Name}");
                    return automation.Automator;
                }
            }

            TraceVerbose("GetAutomation completed execution, no automation found");
            return null;
        }

        /// <summary>
        /// Gets the adapter from the adapters list that has the given unique id.
        /// </summary>
        /// <param name="adapterID">ID of the adapter to search.</param>
        internal IDesignComponent GetAdapter(ComponentIdentity adapterID)
        {
            if (adapterID == null) { return null; }

            TraceVerbose($"GetAdapter started execution, Adapter: {adapterID}");
            IDesignComponent adapter = Adapters.Find(a => a.UniqueId == adapterID);
            if(adapter == null)
            {
                TraceVerbose($"GetAutomation completed execution, no automation found");
            }
            return adapter;
        }

        /// <summary>
        /// Method to trace the executed diagnosing method call.
        /// </summary>
        /// <param name="message">Message about the method call.</param>
        internal void TraceVerbose(string message)
        {
            if (mLogging)
            {
                Diagnostic.TraceVerbose(LOG_CATEGORY, message);
            }
        }

        /// <summary>
        /// Invokes the automation for the given automation name.
        /// </summary>
        /// <param name="automationName">Name of the automation to invoke.</param>
        /// <param name="executedExitPointName">Exit point name with which the execution of the automation completed.</param>
        /// <param name="exception">If any error occurred during execution then this argument returns the exception.</param>
        internal object InvokeAutomation(string automationName, out string executedExitPointName, out Exception exception, params object[] parameterValues)
        {
            // Returns null both when the name is unknown and when the run throws. Only a failed
            // run sets exception, and an unknown name leaves both out values null. Exceptions are
            // logged only when logging is enabled.
            TraceVerbose($"InvokeAutomation started execution, Automation: {automationName}");
            exception = null;
            executedExitPointName = null;

            // Find the automation
            Automator automation = GetAutomation(automationName);

            // Found the automation
            if (automation != null)
            {
                try
                {
                    // Reset the result
                    automation.GetEntryPoint()?.SetPropertyValue("Result", null, null); // reset the Result before each execution.

                    // Execute the automation
                    return automation.InvokeEntryPoint(parameterValues, out executedExitPointName);
                }
                catch (Exception ex)
                {
                    exception = ex;
                    PublishException(ex);
                    return null;
                }
            }

            TraceVerbose($"InvokeAutomation completed execution, Automation: {automationName}");
            return null;
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// Method to verify if Robot RuntimeHelper can run or not.
        /// </summary>
        /// <returns>True/False</returns>
        private bool VerifyCanRun()
        {
            // Without a test status service the helper may run, but any status other than None
            // blocks it. This error is traced even when verbose logging is off.
            ITestStatusService testStatus = mDIProvider.TryGetInstance<ITestStatusService>();
            if (testStatus != null && testStatus.GetStatus() != TestStatus.NotTesting)
            {
                Diagnostic.TraceError(LOG_CATEGORY, $"Robot RuntimeHelper not available when in Test mode.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Method to show Robot RuntimeHelper Window.
        /// </summary>
        private void ShowRobotRuntimeHelper()
        {
            try
            {
                // A non-empty runtime ContextId is treated as a remote session. In that case the
                // message is shown and no UI thread is created.
                if(IsCitrixEnvironment())
                {
                    ShowMessage("Torrovio Robot Runtime Helper is not supported for Citrix environment", false);
                    return;
                }
                if (mFormThread == null || !mFormThread.IsAlive)
                {
                    // Create a new thread. The thread will then create the hidden windows form which will then instantiate the RobotRuntimeHelperWindow and set to be the only window that is visible.
                    // This thread will take care of he runtime helper UI and run independently of any automation or object thread invocation is using spawn.
                    mFormThread = new Thread(new ThreadStart(TestHarnessProc));
                    // WPF windows and Windows Forms message loops need a single-threaded
                    // apartment.
                    mFormThread.SetApartmentState(ApartmentState.STA);
                    mFormThread.Start();
                }
                else
                {
                    // Later calls are marshaled onto the UI thread, since the window may only be
                    // touched from the thread that created it.
                    mHostForm.Invoke(new Action(() =>
                    {
                        // Make the window visible.
                        if (mWindow.WindowState == WindowState.Minimized)
                        {
                            // Only a minimized window is shown again. HideTestHarness minimizes
                            // before hiding, so a window hidden there takes this branch.
                            mWindow.Show();
                            mWindow.BringIntoView();
                            mWindow.WindowState = WindowState.Normal;
                        }
                        mWindow.Focus();
                    }));
                }
            }
            catch (Exception ex)
            {
                // Shown on the calling thread, not on the helper's UI thread.
                ShowMessage(ex.Message, true);
                PublishException(ex);
            }
        }

        /// <summary>
        /// Proc for the TestHarness thread.
        /// </summary>
        private void TestHarnessProc()
        {
            // Discovery runs on the new UI thread before the window is built, so the caller of the
            // first show doesn't wait for it.
            try
            {
                InitializeTestHarness();
                RunHostForm();
            }
            catch (ThreadAbortException)
            {
                TraceVerbose("TestHarness thread is aborted.");
            }
            catch (Exception ex)
            {
                PublishException(ex);
            }
        }

        /// <summary>
        /// Builds the window and runs the hidden host form's message loop. Kept out of
        /// TestHarnessProc, as the message boxes are kept in ShowMessage: where WPF is missing (Mono)
        /// only the methods naming its types fail to compile, so the discovery still runs and the
        /// failure to build the window is caught and published.
        /// </summary>
        private void RunHostForm()
        {
            mWindow = new RobotRuntimeHelperWindow(this, mDIProvider);
            using (mHostForm = new HostForm() { RobotRuntimeHelperWindow = mWindow })
            {
                // Blocks until the form closes; leaving the using block then disposes the
                // form.
                Forms.Application.Run(mHostForm);
            }
        }

        /// <summary>
        /// Shows a message box of the helper on the calling thread, as an error or as information.
        /// </summary>
        private static void ShowMessage(string text, bool isError)
        {
            MessageBox.Show(text, MESSAGE_TITLE, MessageBoxButton.OK, isError ? MessageBoxImage.Error : MessageBoxImage.Information);
        }

        /// <summary>
        /// Method to determine Citrix Environment.
        /// </summary>
        /// <returns>True/False</returns>
        private bool IsCitrixEnvironment()
        {
            return !string.IsNullOrEmpty(mRuntimeEvents.ContextId);
        }

        /// <summary>
        /// Method to initialize the TestHarness
        /// </summary>
        private void InitializeTestHarness()
        {
            try
            {
                TraceVerbose("InitializeTestHarness started execution");

                // Discovery runs once, and only Dispose resets the flag. The flag is set only
                // after discovery completes, so a throwing discovery leaves it false while the
                // finally still traces.
                if (mInitialized == true)
                {
                    return;
                }

                DiscoverSolution();
                TraceVerbose("InitializeTestHarness: setting mTestHarnessForm");
                mInitialized = true;
            }
            finally
            {
                TraceVerbose("InitializeTestHarness completed execution");
            }
        }

        /// <summary>
        /// Method to Discover the Solution pulling Automators and Adapters.
        /// </summary>
        private void DiscoverSolution()
        {
            // Discovery only appends to Automations and Adapters, which start empty only after
            // construction or Dispose.
            TraceVerbose("DiscoverSolution started execution");

            string folderPath = null;

            List<IDesignComponent> scopedAutomatorSets = new List<IDesignComponent>();
            List<IDesignComponent> genericContainers = new List<IDesignComponent>();

            List<string> ids = mProjectContentService.GetFileIds(true).ToList();

            foreach (string fileId in ids)
            {
                IDesignComponent component = mComponentIndexService.GetInstance(new ComponentIdentity(fileId)) as IDesignComponent;

                if (component == null) { continue; }

                // Remember the folder of the test explorer (global automator directory).
                if (component is TestExplorer && mProjectContentService.TryGetPathById(fileId, out string componentPath))
                {
                    // Gets the calling folder (global automator directory).
                    folderPath = System.IO.Path.GetDirectoryName(componentPath);
                    // A test explorer only marks the global automator folder and is not listed.
                    // With several, the last one's folder is kept.
                    continue;
                }

                TraceVerbose($"DiscoverSolution processing designComponent: {component.Name}");

                // Only automators with an entry point are listed.
                if (component is Automator automator && automator.GetEntryPoint() != null)
                {
                    // Found an Automation in the solution.
                    TraceVerbose($"DiscoverSolution found Automation: {automator.Name}");

                    AutomationItemModel automationModel = new AutomationItemModel()
                    {
                        Id = fileId,
                        Name = automator.Name,
                        Automator = automator,
                    };

                    Automations.Add(automationModel);
                }
                else if (component is IRobotInspectorComponent robotInspectorComponent)
                {
                    // Found an Adapter in the solution.
                    TraceVerbose($"DiscoverSolution found Adapter: {component.Name}");
                    Adapters.Add(component);
                    // Adapters also count as scope sets, so automations scoped to them are
                    // filtered below.
                    scopedAutomatorSets.Add(component);
                }
                else if (component is AutomatorSet)
                {
                    // Found a Set, Folder or Control in the solution.
                    scopedAutomatorSets.Add(component);
                }
                else
                {
                    // Generic containers in RIxFramework.
                    DesignComponentInfoAttribute? designAttribute = (component.GetType().GetCustomAttributes(typeof(DesignComponentInfoAttribute), true).FirstOrDefault() as DesignComponentInfoAttribute);

                    // Containers are recognized by an inherited DesignComponentInfo attribute of
                    // kind Container; other components are only traced.
                    if (designAttribute != null && designAttribute.Kind == DesignComponentKind.Container)
                    {
                        genericContainers.Add(component);
                    }
                    else
                    {
                        TraceVerbose($"LoadAutxTab found Object: {component.Name}, Type: {component.GetType()}");
                    }
                }
            }

            //Remove any global automators from automators list if any
            if (!string.IsNullOrWhiteSpace(folderPath))
            {
                // The loop runs in reverse so a removal doesn't skip the next element. The match
                // is a case-insensitive path prefix: with folder Proj\Global, an automation at
                // Proj\Global\Run is removed.
                for (int i = Automations.Count - 1; i >= 0; i--)
                {
                    AutomationItemModel automationInstance = Automations[i];

                    if (mProjectContentService.TryGetPathById(automationInstance.Id, out string automationComponentPath) && automationComponentPath.StartsWithIgnoreCase(folderPath))
                    {
                        Automations.Remove(automationInstance);
                    }
                }
            }

            // Update the Generic Container Name for those Automators which resides under the given (Framework) generic container.
            foreach (IDesignComponent container in genericContainers)
            {
                // An automation under several container folders ends up with the name of the last
                // container processed here, and the scope step below can still overwrite it.
                if (mProjectContentService.TryGetPathById(container.Id.ToString(), out string containerPath))
                {
                    string containerDirectory = Path.GetDirectoryName(containerPath);

                    foreach (AutomationItemModel automation in Automations)
                    {
                        if (mProjectContentService.TryGetPathById(automation.Id, out string automationComponentPath) && automationComponentPath.StartsWithIgnoreCase(containerDirectory))
                        {
                            automation.ContainerName = container.Name;
                        }
                    }
                }
            }

            // Removes the Automators that are not defined in the current scope.
            foreach (var scopedAutomatorSet in scopedAutomatorSets)
            {
                // Automations in a set's scope are dropped unless they are external. External ones
                // take the set's name as container, which overrides any name set above. Ids are
                // compared as strings.
                var scopedAutomatorIds = mScopedAutomationHelper.GetScopedAutomationIds(scopedAutomatorSet, true);

                for (int i = Automations.Count - 1; i >= 0; i--)
                {
                    var automation = Automations[i];
                    if (scopedAutomatorIds.Any(id => id == automation.Automator.Id.ToString()))
                    {
                        if (!automation.Automator.IsExternal)
                        {
                            Automations.RemoveAt(i);
                        }
                        else
                        {
                            automation.ContainerName = scopedAutomatorSet.Name;
                        }
                    }
                }
            }

            TraceVerbose("DiscoverSolution completed execution");
        }

        /// <summary>
        /// Method to Hide TestHarness Window.
        /// </summary>
        private void HideTestHarness()
        {
            if (mHostForm == null)
            {
                return;
            }

            mHostForm.Invoke(new Action(() =>
            {
                // The window is minimized first so ShowRobotRuntimeHelper, which re-shows only
                // minimized windows, restores it.
                mWindow.WindowState = WindowState.Minimized;
                mWindow.Hide();
            }));
        }

        #endregion Private Methods

        #region Private Variables

        /// <summary>
        /// DI Provider.
        /// </summary>
        private readonly IDIProvider mDIProvider;

        /// <summary>
        /// Runtime Events.
        /// </summary>
        private readonly IRuntimeEvents mRuntimeEvents;

        /// <summary>
        /// Component Index Service.
        /// </summary>
        private readonly IComponentIndexService mComponentIndexService;

        /// <summary>
        /// Project Content Service.
        /// </summary>
        private readonly IProjectContentService mProjectContentService;

        /// <summary>
        /// Scoped Automation Helper.
        /// </summary>
        private readonly IScopedAutomationHelper mScopedAutomationHelper;

        /// <summary>
        /// Instance of the Robot Runtime Helper Form (a HostForm; held as a Form for the reason given
        /// at mWindowInstance: HostForm names the WPF window).
        /// </summary>
        private Forms.Form mHostForm = null;

        /// <summary>
        /// Holder of the threa instance in which the Robot Runtime Helper Window is running.
        /// </summary>
        private Thread mFormThread = null;

        /// <summary>
        /// UI instance. Held as an object so that the service's type loads where WPF's Window is
        /// missing (Mono); there the window is never built.
        /// </summary>
        private object mWindowInstance = null;

        private RobotRuntimeHelperWindow mWindow
        {
            get => (RobotRuntimeHelperWindow)mWindowInstance;
            set => mWindowInstance = value;
        }

        /// <summary>
        /// Replaced in the constructor: true only when a log level is configured for LOG_CATEGORY.
        /// Otherwise verbose traces and exception publishing are skipped.
        /// </summary>
        private volatile bool mLogging = true;

        private volatile bool mInitialized;

        private readonly object mFormLock = new object();

        private const string LOG_CATEGORY = "TorrovioRobotRuntimeHelper";

        public const string MESSAGE_TITLE = "Torrovio Robot Runtime Helper";

        private ContextType mCurrentRuntimeContext;

        #endregion Private Variables
    }
}
