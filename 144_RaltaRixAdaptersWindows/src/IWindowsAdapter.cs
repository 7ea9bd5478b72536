/*
 * Top-level contract for the adapter over Windows processes. It keeps the list of watched
 * processes, looks windows up by handle, raises creation and destruction events for processes and
 * windows, and receives focus changes from windows. It also extends IAdapter,
 * IExtenderProviderService and IXrayHost, so one object serves all three roles.
 */
using RaltaRix.Adapters.Xray;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Windows.Forms;
using Torrovio.Interop;

namespace RaltaRix.Adapters.Windows
{
    public interface IWindowsAdapter : IAdapter, IExtenderProviderService, IXrayHost
    {
        WindowsProcessList Processes { get; }
        int IdleTimeout { get; set; }
        ReplacementTargetManager ReplacementTargetManager { get; }
        IDictionary WindowsDictionary { get; }
        IDictionary CreatedWindowsDictionary { get; }
        string AdapterFeatureFlagsJson { get; }
        int ProcessId { get; }

        bool HTMLEventsEnabled { get; set; }

        /// <summary>
        /// Maps a Type to an array of strings; HTMLEventsEnabled is a separate switch.
        /// </summary>
        Dictionary<Type,string[]> HTMLEvents { get;  set; }
        
        
        void AlertAdapterUnstable();
        bool ContainsProcess(int processId);
        IWindowsProcess GetProcessById(int id);
        event WindowsProcessEventHandler ProcessCreated;
        event WindowsProcessEventHandler ProcessDestroyed;
        event WindowEventHandler WindowCreated;
        event WindowEventHandler WindowDestroyed;
        IWindow GetWindow(IntPtr hwnd);
        bool ExcludesProcess(IWindowsProcess process);
        void WindowGotFocus(IWindow window);
        void WindowLostFocus(IWindow window);
        IntPtr GetSelectedReparentedWindow();
        void OnHideableWindowCreated(ref Message m);
    }
}
