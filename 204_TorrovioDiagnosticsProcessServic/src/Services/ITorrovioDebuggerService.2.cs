using System.Collections.Generic;
using Torrovio.Diagnostics.Common.IPC;
using Torrovio.Diagnostics.ProcessService.Helpers;

namespace Torrovio.Diagnostics.ProcessService.Services
{
    public interface ITorrovioDebuggerService
    {
        bool StartDebugger(DumpTaskProcess taskProcess, string dumpLocation);
        void StopDebugger();
        void SendMessage(MessageType messageType, string message);
        System.Threading.ManualResetEvent DebuggerExitEvent { get; }
        ICollection<IpcMessage> DebuggerIpcMessages();
        ICollection<string> DebuggerConsoleMessages();
        bool IsDebuggerRunning {get;}
    }
}
