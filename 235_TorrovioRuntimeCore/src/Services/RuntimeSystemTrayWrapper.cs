/*
 * Registers and removes the system-wide hotkey for the runtime's main window through Win32 calls.
 * RegisterGlobalHotkey obtains a fresh global atom to use as the hotkey id, parses the configured
 * hotkey text into modifiers and key, and binds them to the main window handle.
 * UnregisterGlobalHotkey takes that same id back to delete the atom and release the binding. Both
 * return early when no main window exists.
 */
using Torrovio.Core;
using Torrovio.Core.Services;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.Runtime.Core;
using Torrovio.Runtime.Core.Services;
using Torrovio.Shared;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;

namespace Torrovio.Runtime.Core.Services
{
    [ExcludeFromCodeCoverage]
    [Service(typeof(IRuntimeSystemTrayWrapper), ServiceType = ServiceType.External, SupportedContainers = SupportedContainers.Studio)]
    public class RuntimeSystemTrayWrapper : IRuntimeSystemTrayWrapper
    {
        private readonly ILogger mLogger;
        private readonly IWindowManagementService mWindowManagementService;
        private readonly IWindowHelperService mWindowHelperService;
        private readonly IRuntimeHotkeyParser mRuntimeHotkeyParser;
        private const string HOTKEY_ATOM_PREFIX = "TorrovioRuntime";

        [DllImport("kernel32")]
        internal static extern int GlobalAddAtom(string lpString);

        [DllImport("kernel32")]
        internal static extern int GlobalDeleteAtom(int atom);

        public RuntimeSystemTrayWrapper(ILogger logger, IWindowManagementService windowManagementService, IWindowHelperService windowHelperService, IRuntimeHotkeyParser runtimeHotkeyParser)
        {
            mLogger = logger;
            mWindowManagementService = windowManagementService;
            mWindowHelperService = windowHelperService;
            mRuntimeHotkeyParser = runtimeHotkeyParser;
        }

        public int RegisterGlobalHotkey(string hotkey)
        {
            var window = mWindowManagementService.GetMainWindow();
            // Zero tells the caller that nothing was registered.
            if (window == null) { return 0; }

            IntPtr handle = mWindowHelperService.GetWindowHandle(window);
            // The atom name joins the prefix with the current local time text, so registrations
            // made at different times request different atoms.
            string hotkeyKey = HOTKEY_ATOM_PREFIX + DateTime.Now.ToString();
            var hotkeyId = GlobalAddAtom(hotkeyKey);

            HotkeyInfo hotkeyInfo = mRuntimeHotkeyParser.ParseHotKey(hotkey);

            // A zero return means the binding failed; this is only logged, and the atom id is
            // returned either way.
            if (global::RaltaRix.Interop.External.Windows.User.RegisterHotKey(handle, hotkeyId, hotkeyInfo.KeyModifiers, hotkeyInfo.Key) == 0)
            {
                mLogger.LogInformation<RuntimeSystemTrayService>(RuntimeLoggerConsts.RUNTIME, "Could not register system level hot key for runtime system tray icon display.");
            }
            else
            {
                mLogger.LogDebug<RuntimeSystemTrayService>(RuntimeLoggerConsts.RUNTIME, "Registered system level hot key for runtime system tray icon display.");
            }

            return hotkeyId;
        }

        public void UnregisterGlobalHotkey(int hotkeyId)
        {
            var window = mWindowManagementService.GetMainWindow();
            if (window == null) { return; }

            IntPtr handle = mWindowHelperService.GetWindowHandle(window);
            // The atom is deleted before the hotkey binding is released; both calls use the same
            // id.
            GlobalDeleteAtom(hotkeyId);
            global::RaltaRix.Interop.External.Windows.User.UnregisterHotKey(handle, hotkeyId);
        }
    }
}
