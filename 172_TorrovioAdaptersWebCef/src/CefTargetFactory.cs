/*
 * Builds adapter targets for processes that load libcef.dll, as named in the TargetFactory
 * attribute. Initialize registers the translator assembly. CreateTarget replaces each default
 * IWindow whose class is CefBrowserWindow with a VirtualCefBrowserTarget, all bound to one
 * UniversalWebSharingService that the factory creates on the first such window. OnCreated records
 * the process's initialized events once, and CreateTarget starts the main-process events on its
 * first browser window. When the service reports that the messaging host has connected, every
 * registered browser target is allowed to match. Detach closes those targets, disposes the service
 * and balances the logging started earlier.
 */
using System;
using System.ComponentModel;
using System.Linq;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Virtual;
using RaltaRix.Adapters.Web.Universal.Common;
using RaltaRix.Diagnostics;
using RaltaRix.Adapters.Web.Universal;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Adapters.Windows;

namespace Torrovio.Adapters.Web.Cef
{


    /// <summary>
    /// This is the Virtual Cef TargetFactory for the Web Tools. It extends the <see cref="BaseVirtualTargetFactory"/> which handles
    /// translator files needed to run your translator. You must specify both target and .NET files for injecting into the application
    /// through the <see cref="VirtualTranslatorFilesToInject"/> abstract property.
    /// </summary>
    [TargetFactory("Cef Target Factory", "libcef.dll")]
    public class CefTargetFactory : BaseVirtualTargetFactory
    {
        #region Private Constants
        private const string ClassName = "CefTargetFactory";
        private const string TRANSLATOR_FILENAME = "Torrovio.Translators.Web.Cef.dll";
        private const string DIALOG_WARNING_MESSAGE = "An embedded Chromium window has been detected. To interrogate these controls, " +
                                                      "enable the HookChildProcesses property on your adapter and restart interrogation. To prevent this " +
                                                      "message from displaying again, set the CEF Target Factory's ShowPropertyWarning property to false.";
        private const string DIALOG_WARNING_CAPTION = "Embedded Chromium Detected";
        #endregion Private Constants

        #region Internal Constants
        private const string BROWSER_WINDOW_CLASS_NAME = "CefBrowserWindow";
        private const string CEF_TYPE_TO_TRACK = "CefSharp.WinForms.ChromiumWebBrowser, CefSharp.WinForms";
        #endregion Internal Constants

        #region Private member variables

        /// <summary>
        /// CreateTarget sets this on the first browser window and Detach clears it. It makes
        /// CreateMainEvents run once per attachment and gates the matching
        /// CefEventLogger.StopLogging call.
        /// </summary>
        private bool mIsMainProcess;
        /// <summary>
        /// Keeps OnCreated from creating the initialized events more than once; Detach clears it so
        /// a later OnCreated logs them again.
        /// </summary>
        private bool mIsCefLoggingStarted = false;

        /// <summary>
        /// Null until CreateTarget meets the first browser window. After that, every
        /// VirtualCefBrowserTarget from this factory is initialized with this one instance, and
        /// Detach disposes it and sets it back to null.
        /// </summary>
        private UniversalWebSharingService mWebSharingService;

        #endregion

        #region Public Properties
        /// <summary>
        /// Shows a warning dialog if the HookChildProcesses property is false on the adapter and an embedded Chromium window is found in the application. HookChildProcesses is required for embedded Chromium support
        /// </summary>
        [Description("Shows a warning dialog if the HookChildProcesses property is false on the adapter and an embedded Chromium window is found in the application. HookChildProcesses is required for embedded Chromium support")]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public bool ShowPropertyWarning { get; set; } = true;
        #endregion Public Properties

        #region Overridden Methods
        public override void Initialize(ITarget target)
        {
            if (target == null) throw new ArgumentNullException("target");

            base.Initialize(target);

            // The translator name is passed through PathEx.FixAssemblyName with each flag value,
            // and both results are added as file references.
            Adapter.AddFileReference(PathEx.FixAssemblyName(TRANSLATOR_FILENAME, false));
            Adapter.AddFileReference(PathEx.FixAssemblyName(TRANSLATOR_FILENAME, true));
        }

        /// <summary>
        /// Return the translator files to inject into the targeted process (when launching).
        /// NOTE: BaseVirtualTargetFactory will inject these files during <see cref="BaseVirtualTargetFactory.Initialize"/>
        /// </summary>
        protected override FileToInject[] VirtualTranslatorFilesToInject
        {
            get
            {
                return new[]
                {
                    new FileToInject(TRANSLATOR_FILENAME, true)
                };
            }
        }

        /// <summary>
        /// Throws on null arguments. Returns null for any request that is not for an IWindow, or
        /// whose default window class is not CefBrowserWindow; only those browser windows get a
        /// VirtualCefBrowserTarget.
        /// </summary>
        public override ITarget CreateTarget(Type targetType, ITarget defaultTarget)
        {
            if (targetType == null) throw new ArgumentNullException("targetType");
            if (defaultTarget == null) throw new ArgumentNullException("defaultTarget");

            string methodName = $"{ClassName}.CreateTarget";

            ITarget target = null;

            if (targetType == typeof(IWindow))
            {
                // A default target that is not an IWindow becomes null here and is then skipped by
                // the null check.
                var defaultWindow = defaultTarget as IWindow;

                if (defaultWindow != null && defaultWindow.WindowClassName == BROWSER_WINDOW_CLASS_NAME)
                {
                    if (!mIsMainProcess)
                    {
                        // The window's process must implement IProcessIdProvider, or this cast
                        // throws InvalidCastException. The same pid later names the sharing
                        // service.
                        CefEventLogger.CreateMainEvents(((IProcessIdProvider)defaultWindow.Process).Pid);
                        mIsMainProcess = true;
                    }

                    // The service must exist before CreateCefBrowserTarget, which hands it to the
                    // new target. The returned flag is true only for this factory's first browser
                    // window, so the warning below appears once per service.
                    bool isNewWebSharingService = CreateSharingService(defaultWindow);

                    target = CreateCefBrowserTarget(defaultWindow);

                    if (isNewWebSharingService)
                    {
                        // The check applies only to a WindowsAdapter with HookChildProcesses
                        // turned off. The trace warning is written even when ShowPropertyWarning
                        // is false, so turning the dialog off still keeps the diagnostic.
                        if (Adapter is WindowsAdapter winAdapter && !winAdapter.HookChildProcesses)
                        {
                            if (ShowPropertyWarning)
                            {
                                target.ShowInterrogationDialog(DIALOG_WARNING_MESSAGE, DIALOG_WARNING_CAPTION);
                            }

                            Diagnostic.TraceWarning(TraceCategory.ADAPTERS, Adapter, null, methodName + ": " + DIALOG_WARNING_MESSAGE);
                        }
                    }
                }
            }
            return target;
        }

        /// <summary>
        /// The initialized events require the factory's target to be an IWindowsModule. If it is
        /// not, the flag stays false and a later OnCreated tries again.
        /// </summary>
        protected override void OnCreated(System.EventArgs args)
        {
            if (!mIsCefLoggingStarted)
            {
                if (Target is IWindowsModule winModule)
                {
                    // The flag is set before the call, so a CreateInitializedEvent call that
                    // throws is not retried on a later OnCreated.
                    mIsCefLoggingStarted = true;
                    CefEventLogger.CreateInitializedEvent(((IProcessIdProvider)winModule.Process).Pid, winModule.Process.CommandLine);
                }
            }

            (Adapter as IWindowsAdapter).ReplacementTargetManager.AddTypeToTrack(CEF_TYPE_TO_TRACK);


            // base.OnCreated runs last, after event logging and type tracking are in place.
            base.OnCreated(args);
        }

        public override void Detach()
        {
            // Targets are told the browser is closing while the service still lists them, since
            // GetRegisteredHandlers must be read before the service is disposed.
            if (mWebSharingService != null)
            {
                // Close down each registered handler in the websharingService
                foreach (IUniversalWebSharingHandler handler in mWebSharingService.GetRegisteredHandlers())
                {
                    if (handler is VirtualCefBrowserTarget cefBrowserTarget)
                    {
                        cefBrowserTarget.OnBrowserClosing();
                    }
                }

                // Unsubscribing before the field is nulled keeps OnMessagingHostConnected, which
                // dereferences mWebSharingService, from being invoked for this factory afterwards.
                mWebSharingService.MessagingHostConnected -= OnMessagingHostConnected;
                mWebSharingService.Dispose();
                mWebSharingService = null;
            }

            base.Detach();

            // StopLogging runs only if this factory called CreateMainEvents, so CefEventLogger's
            // subscriber count gets exactly one decrement per increment.
            if (mIsMainProcess)
            {
                CefEventLogger.StopLogging();
                mIsMainProcess = false;
            }

            mIsCefLoggingStarted = false;

        }

        public override bool IsPriorityFactory
        {
            get
            {
                return true;
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Creates a UniversalWebSharingService if one has not already been created.
        /// </summary>
        /// <param name="window"></param>
        /// <returns>true if a new UniversalWebSharingService was created</returns>
        private bool CreateSharingService(IWindow window)
        {
            string methodName = $"{ClassName}.CreateSharingService";

            // A later browser window in the same factory reuses the existing service, and the
            // method returns false.
            if (mWebSharingService == null)
            {
                var processwindowsPid =  ((IProcessIdProvider)window.Process).Pid;
                
                // The service name is built from the window's process id; for example, pid 4120
                // gives Cef_4120.
                string serviceName = $"Cef_{processwindowsPid}";
                
                mWebSharingService = new UniversalWebSharingService(null);
                // Because the handler is subscribed before Initialize, it is already attached
                // whenever the service raises MessagingHostConnected from then on.
                mWebSharingService.MessagingHostConnected += OnMessagingHostConnected;
                mWebSharingService.Initialize(serviceName, null);

                return true;
            }

            return false;
        }

        private VirtualCefBrowserTarget CreateCefBrowserTarget(IWindow defaultWindow)
        {
            // The result is cast with as, so a null or differently typed result ends in an
            // ApplicationException rather than a null target.
            var cefTarget = TargetContainer.CreateTarget(typeof(VirtualCefBrowserTarget)) as VirtualCefBrowserTarget;
            if (cefTarget == null)
            {
                throw new ApplicationException("Failed to create VirtualCefBrowserTarget for CefBrowserWindow");
            }

            // The target is bound to the default window and the shared service. mWebSharingService
            // is already set here because CreateTarget calls CreateSharingService first.
            cefTarget.Initialize(defaultWindow, mWebSharingService);

            return cefTarget;
        }

        private void OnMessagingHostConnected(object sender, EventArgs e)
        {
            // Now that we're connected to the Messaging Host, it is safe to interrogate CefBrowserControls
            // and allow them to match to CefBrowserTargets. Call AllowMatchOnIdle on each CefBrowserTarget
            // and then reset idle so that the interrogation engine will process the newly allowed matches.
            string methodName = $"{ClassName}.OnMessagingHostConnected";
            Diagnostic.TraceInfo(TraceCategory.ADAPTERS, Adapter, null, methodName + ": MessagingHost Connected");

            // The IWindow's process should also be the IWindowsModule's process, so just get it from that.
            if (Target is IWindowsModule window)
            {
                // Handlers that are not VirtualCefBrowserTarget instances are skipped.
                foreach (IUniversalWebSharingHandler handler in mWebSharingService.GetRegisteredHandlers())
                {
                    if (handler is VirtualCefBrowserTarget cefBrowserTarget)
                    {
                        cefBrowserTarget.AllowMatchOnIdle();
                    }
                }
                // ResetIdle runs once, after every browser target has been allowed to match,
                // rather than once per target.
                window.Process.ResetIdle(IdleChange.HierarchyChanged);
            }
        }
        #endregion Private Methods
    }
}
