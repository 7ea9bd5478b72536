/*
 * Describes one monitored process: its handle, modules, windows, child processes and launch
 * options, plus the lifecycle, idle, module and window events it raises. Through
 * ISynchronizeInvoke, callers can marshal work onto the thread the process object needs. Start and
 * Stop drive the process, each bounded by timeouts and reporting success as a bool. Target
 * factories and custom IPC handlers are registered here as well.
 */
using RaltaRix.Adapters.Targets;
using System;
using System.ComponentModel;
using System.ComponentModel.Design;

namespace RaltaRix.Adapters.Windows
{
    public interface IWindowsProcess : ITarget, ILogicalContainer, ITargetProvider, IProcessIdProvider, ISynchronizeInvoke
    {
        IServiceProvider ServiceProvider { get; }
        ITargetContainer ProcessTargetContainer { get; }

        IWindowsAdapter Adapter { get; }
        IntPtr Handle { get;  }
        bool HasExited {get;}
        WindowsModuleList Modules {get;}
        IWindowsProcess Parent { get; set; }
        string Path { get; }        
        WindowsProcessList Processes {get;}
        IWindowsProcess[] SubProcesses { get; }
        WindowList Windows {get;}
        bool HideApplication { get; set; }
        bool HookChildProcesses {get;set;}
        bool InjectSuspended { get; set; }
        bool HookConsole { get; set; }
        bool SuppressForegroundWindows { get; set; }
        bool ReparentApplication { get; set; }
        bool Is64Bit { get; }
        string CommandLine { get; }

        IWindow GetWindow(IntPtr hwnd);
        IWindow GetWindowOrEnqueuedWindow(IntPtr hwnd);
        WindowList GetEnqueuedCreatedWindows();
        bool Start(WindowsProcessStartMethod method, string path, string args, string dir, string targetPath, int timeout);
        /// <summary>
        /// closeTimeout and terminateTimeout are given separately, so the close and terminate
        /// phases of a WindowsProcessStopMethod each get their own limit.
        /// </summary>
        bool Stop(WindowsProcessStopMethod method, int closeTimeout, int terminateTimeout, bool stopChildren, bool dispose);
        void Terminate();
        void RaiseException(Exception ex);
        void ResetIdle(IdleChange change);

        event EventHandler Created;
        event EventHandler Destroyed;
        event EventHandler<IdleEventArgs> Idle;
        event WindowsModuleEventHandler ModuleLoaded;
        event WindowsProcessEventHandler ChildProcessCreated;
        event WindowEventHandler WindowCreated;
        event WindowEventHandler WindowDestroyed;

        ITarget CreateTarget(Type targetType, ITarget defaultTarget);
        void RegisterTargetFactory(ITargetFactory factory);
        void UnregisterTargetFactory(ITargetFactory factory);
        void RegisterForCustomIpcMessageEvent(uint applicationId, CustomIpcMessageEventHandler customIpcMessageEventHandler);
        /// <summary>
        /// Unregistering takes only the application id, so each registration is identified by its
        /// id rather than by its handler.
        /// </summary>
        void UnRegisterForCustomIpcMessageEvent(uint applicationId);
        void RegisterOleMessageFilter();
        
        bool WaitForInteractable(int timeout);
    }
}
