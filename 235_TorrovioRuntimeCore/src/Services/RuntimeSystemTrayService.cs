/*
 * Decides from the runtime config whether the tray icon is shown and, when it is configured
 * hidden, lets a global hotkey reveal it. RegisterHotkey raises VisibilityChanged with the
 * configured state. Only for a hidden icon does it hook the main window's message procedure and
 * register the hotkey through the wrapper, after which WndProc raises VisibilityChanged(true) on
 * each hotkey message. UnregisterHotkey undoes both and relies on the mShowTrayIcon value stored
 * by RegisterHotkey, so it must follow it. GetIcon resolves the configured .ico file and falls
 * back to the embedded default icon.
 */
using Torrovio.Core;
using Torrovio.Core.AssemblyServices;
using Torrovio.Core.Configuration;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Configuration;
using Torrovio.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;

namespace Torrovio.Runtime.Core.Services
{
    [Service(typeof(IRuntimeSystemTrayService), SupportedContainers = SupportedContainers.Studio)]
    public class RuntimeSystemTrayService : IRuntimeSystemTrayService
    {
        private readonly ILogger mLogger;
        private readonly IFileService mFileService;
        private readonly IAssemblyHelperService mAssemblyHelperService;
        private readonly IRuntimeConfigLoaderService mRuntimeConfigLoaderService;
        private readonly IConfigurationLocationService mConfigurationLocationService;
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IWindowHelperService mWindowHelperService;
        private readonly IRuntimeSystemTrayWrapper mRuntimeSystemTrayWrapper;

        /// <summary>
        /// Hotkey id taken from the wrapper; it keeps 100 until RegisterHotkey assigns one, and the
        /// wrapper returns 0 when no main window exists.
        /// </summary>
        private int mHotkeyId = 100;
        /// <summary>
        /// Cached config flag that gates both UnregisterHotkey and WndProc; its default false means
        /// UnregisterHotkey called before RegisterHotkey still runs the unhook and unregister
        /// steps.
        /// </summary>
        private bool mShowTrayIcon;
        private HwndSource mWindowSource;

        public RuntimeSystemTrayService(ILogger logger,
            IRuntimeConfigLoaderService runtimeConfigLoaderService,
            IFileService fileService,
            IAssemblyHelperService assemblyHelperService,
            IConfigurationLocationService configurationLocationService,
            IWindowManagementService windowManagementService,
            IWindowHelperService windowHelperService,
            IRuntimeSystemTrayWrapper runtimeSystemTrayWrapper)
        {
            mLogger = logger;
            mRuntimeConfigLoaderService = runtimeConfigLoaderService;
            mFileService = fileService;
            mAssemblyHelperService = assemblyHelperService;
            mConfigurationLocationService = configurationLocationService;
            mWindowManagementService = windowManagementService;
            mWindowHelperService = windowHelperService;
            mRuntimeSystemTrayWrapper = runtimeSystemTrayWrapper;
        }

        /// <summary>
        /// Raised with the configured visibility by RegisterHotkey, and with true each time the
        /// hotkey is pressed while the icon is configured hidden.
        /// </summary>
        public event NotifyEventHandler VisibilityChanged;

        public void RegisterHotkey()
        {
            var trayIconModel = mRuntimeConfigLoaderService.GetModel().TrayIcon;
            mShowTrayIcon = trayIconModel.ShowTrayIcon;
            VisibilityChanged?.Invoke(this, new TrayIconVisibilityArgs(mShowTrayIcon));
            // A visible icon needs no hotkey, so hooking and registration are skipped.
            if (mShowTrayIcon) { return; }

            var window = mWindowManagementService.GetMainWindow();
            // Without a main window there is no handle to hook or bind the hotkey to, so mHotkeyId
            // keeps its previous value.
            if (window == null) { return; }
            var handle = mWindowHelperService.GetWindowHandle(window);
            // The hook is installed before the hotkey is registered, so the window procedure is
            // already in place when the first WM_HOTKEY arrives.
            HookWndProc(handle);
            mHotkeyId = mRuntimeSystemTrayWrapper.RegisterGlobalHotkey(trayIconModel.HotKey);
        }

        public void UnregisterHotkey()
        {
            if (mShowTrayIcon) { return; }
            UnhookWndProc();
            mRuntimeSystemTrayWrapper.UnregisterGlobalHotkey(mHotkeyId);
        }

        public Icon GetIcon()
        {
            var icon = mRuntimeConfigLoaderService.GetModel().TrayIcon.FileName;
            // Only .ico files are accepted, compared case-insensitively; for example "tray.ICO"
            // passes, while "tray.png" or an empty name goes straight to the default icon.
            if (string.IsNullOrEmpty(icon) || string.Compare(Path.GetExtension(icon), ".ico", comparisonType: StringComparison.OrdinalIgnoreCase) != 0)
            {
                return GetDefaultIcon();
            }

            try
            {
                // A relative name is tried against the application location first, then the
                // current user's base location; the first combination that exists replaces icon.
                if (!Path.IsPathRooted(icon))
                {
                    var locations = new[]
                    {
                        mConfigurationLocationService.GetApplicationLocation(),
                        mConfigurationLocationService.GetBaseUserLocation(ConfigurationLocation.Current)
                    };

                    var fileLocated = false;
                    foreach (string location in locations)
                    {
                        string path = Path.Combine(location, icon);
                        if (mFileService.FileExists(path))
                        {
                            fileLocated = true;
                            icon = path;
                            break;
                        }
                    }
                    // When neither location holds the file, only an error is logged and the Icon
                    // constructor is still tried with the unresolved relative name; any exception
                    // it throws is caught below.
                    if (!fileLocated)
                    {
                        mLogger.LogError<RuntimeSystemTrayService>(RuntimeLoggerConsts.RUNTIME, $"Failed to locate tray icon file: {icon}");
                    }
                }

                return new Icon(icon);
            }
            catch (Exception e)
            {
                // Any exception while locating or loading the configured file is logged and
                // answered with the default icon instead.
                mLogger.LogError<RuntimeSystemTrayService>(RuntimeLoggerConsts.RUNTIME, e, $"Failed to load tray icon file: {icon}");
                return GetDefaultIcon();
            }
        }

        [ExcludeFromCodeCoverage]
        protected internal virtual void HookWndProc(IntPtr windowHandle)
        {
            // FromHwnd returns null when the handle has no WPF HwndSource; no hook is then added,
            // and UnhookWndProc later does nothing.
            mWindowSource = HwndSource.FromHwnd(windowHandle);
            mWindowSource?.AddHook(WndProc);
        }

        [ExcludeFromCodeCoverage]
        protected internal virtual void UnhookWndProc()
        {
            mWindowSource?.RemoveHook(WndProc);
        }

        /// <summary>
        /// Loads the icon embedded in the entry assembly as a WPF pack resource; returns null when
        /// the resource is missing or the lookup throws.
        /// </summary>
        private Icon GetDefaultIcon()
        {
            Stream iconStream;
            try
            {
                var assemblyName = mAssemblyHelperService.GetEntryAssemblyName();
                iconStream = System.Windows.Application
                    .GetResourceStream(new Uri($"pack://application:,,,/{assemblyName};component/Properties/Torrovio.ico"))?.Stream;
                if (iconStream == null)
                {
                    return null;
                }
            }
            catch (Exception e)
            {
                mLogger.LogError<RuntimeSystemTrayService>(RuntimeLoggerConsts.RUNTIME, e, "Failed to load default icon file");
                return null;
            }

            // The stream is disposed once the Icon has been built from it; the icon is created
            // through a NotifyIcon and returned from its Icon property.
            using (iconStream)
            {
                var notifyIcon = new NotifyIcon
                {
                    Icon = new Icon(iconStream)
                };
                return notifyIcon.Icon;
            }
        }

        [ExcludeFromCodeCoverage]
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wparam, IntPtr lparam, ref bool handled)
        {
            // Every hotkey message while the icon is configured hidden asks for it to be shown;
            // handled is not set and zero is returned.
            if (msg == NativeWindowConstants.WM_HOTKEY && !mShowTrayIcon)
            {
                VisibilityChanged?.Invoke(this, new TrayIconVisibilityArgs(true));
            }
            return IntPtr.Zero;
        }
    }
}
