/*
 * Contract describing a process by id, name, handles and file name. It is disposable and raises an
 * Exited event.
 */
using System;
namespace Torrovio.Shared
{
    public interface IProcessInformation : IDisposable
    {
        int Id { get; }
        string Name { get; }
        IntPtr Handle { get; }
        bool HasExited { get; }
        IntPtr MainWindowHandle { get; }
        string FileName { get; }

        bool EnableEvents { get; set; }

        event EventHandler Exited;
    }
}
