using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Torrovio.Core.Shared;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Startup.Services;

namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// Finds and inspects the processes of this machine. A process is "injected" when one of Torrovio's injected modules
/// (the Windows broker, the Scout interop) is loaded in it. Parent processes and bitness are read from /proc where the
/// system has it, else through Windows.
/// </summary>
[Registration(RegistrationType.Singleton, typeof(IApplicationProcessService))]
public class ApplicationProcessService : IApplicationProcessService
{
    private const string CLASS_NAME = nameof(ApplicationProcessService);
    private const int ERROR_ACCESS_DENIED = 5;

    private static readonly string[] sInjectedModuleNames =
    {
        "Torrovio.Windows.Broker.x32.dll",
        "Torrovio.Windows.Broker.x64.dll",
        "Torrovio.Scout.Interop.dll"
    };

    private static readonly string[] sStudioProcessNames = { "Torrovio.RobotStudio" };

    private static readonly string[] sRuntimeProcessNames = { "Torrovio.RobotRuntime", "RaltaRix.Runtime" };

    private readonly IFileLoggerService mFileLoggerService;

    [StructLayout(LayoutKind.Sequential)]
    private struct PROCESS_BASIC_INFORMATION
    {
        public IntPtr ExitStatus;
        public IntPtr PebBaseAddress;
        public IntPtr AffinityMask;
        public IntPtr BasePriority;
        public IntPtr UniqueProcessId;
        public IntPtr InheritedFromUniqueProcessId;
    }

    [DllImport("ntdll.dll")]
    private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass,
        ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

    [DllImport("kernel32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool IsWow64Process(IntPtr processHandle, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

    public ApplicationProcessService(IFileLoggerService fileLoggerService)
    {
        mFileLoggerService = fileLoggerService;
    }

    public List<Process> GetRunningProcesses()
    {
        return Process.GetProcesses().ToList();
    }

    public Process GetProcessById(int processId)
    {
        try
        {
            return Process.GetProcessById(processId);
        }
        catch (ArgumentException)
        {
            mFileLoggerService.Warn($"{CLASS_NAME}.{nameof(GetProcessById)}: No process runs with id {processId}");
            return null;
        }
    }

    public List<Process> GetProcessesByName(string processName)
    {
        string name = Path.GetFileNameWithoutExtension(processName?.Trim() ?? string.Empty);
        return Process.GetProcessesByName(name).ToList();
    }

    public bool IsProcessRunning(int processId, string processName)
    {
        Process process = GetProcessById(processId);
        try
        {
            return process != null && !process.HasExited && process.ProcessName == processName;
        }
        catch (Exception)
        {
            return false;
        }
    }

    public Process GetParentProcess(Process process)
    {
        int parentId = File.Exists($"/proc/{process.Id}/stat") ? ReadParentIdFromProc(process.Id) : QueryParentId(process);
        return parentId > 0 ? GetProcessById(parentId) : null;
    }

    public List<IInjectedProcess> GetInjectedProcesses()
    {
        return GetRunningProcesses().Where(IsTorrovioInjected).Select(p => (IInjectedProcess)new InjectedProcess(p)).ToList();
    }

    public bool IsTorrovioInjected(Process process)
    {
        try
        {
            return process.Modules.Cast<ProcessModule>()
                .Any(module => sInjectedModuleNames.Contains(module.ModuleName, StringComparer.OrdinalIgnoreCase));
        }
        catch (Exception)
        {
            // Modules of a process this one may not read, or that has exited
            return false;
        }
    }

    public bool IsTorrovioStudioProcess(Process process)
    {
        return sStudioProcessNames.Contains(process.ProcessName, StringComparer.OrdinalIgnoreCase);
    }

    public bool IsTorrovioRuntimeProcess(Process process)
    {
        return sRuntimeProcessNames.Contains(process.ProcessName, StringComparer.OrdinalIgnoreCase);
    }

    public bool IsTorrovioProductProcess(Process process)
    {
        return IsTorrovioStudioProcess(process) || IsTorrovioRuntimeProcess(process);
    }

    public bool Is64BitProcess(Process process)
    {
        if (!Environment.Is64BitOperatingSystem)
        {
            return false;
        }

        string executable = $"/proc/{process.Id}/exe";
        if (File.Exists(executable))
        {
            // ELF header: byte 4 is the class, 2 for 64-bit
            using FileStream stream = File.OpenRead(executable);
            byte[] header = new byte[5];
            return stream.Read(header, 0, header.Length) == header.Length && header[4] == 2;
        }

        if (!IsWow64Process(process.Handle, out bool isWow64))
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }

        return !isWow64;
    }

    public bool IsAccessDenied(Process process)
    {
        try
        {
            _ = process.MainModule;
            return false;
        }
        catch (Exception exception)
        {
            return IsAccessDeniedException(exception);
        }
    }

    public bool IsAccessDeniedException(Exception exception)
    {
        return exception is UnauthorizedAccessException ||
               (exception is Win32Exception win32Exception && win32Exception.NativeErrorCode == ERROR_ACCESS_DENIED);
    }

    public ICollection<Module> ProcessModulesList(Process process)
    {
        return process.Modules.Cast<ProcessModule>()
            .Select(module => new Module { Name = module.ModuleName, Path = module.FileName })
            .ToList();
    }

    public Process StartProcess(ProcessStartInfo startInfo)
    {
        return Process.Start(startInfo);
    }

    private static int ReadParentIdFromProc(int processId)
    {
        // pid (comm) state ppid ...; comm may hold spaces and parentheses
        string stat = File.ReadAllText($"/proc/{processId}/stat");
        string[] fields = stat.Substring(stat.LastIndexOf(')') + 2).Split(' ');
        return int.Parse(fields[1]);
    }

    private static int QueryParentId(Process process)
    {
        var information = new PROCESS_BASIC_INFORMATION();
        int status = NtQueryInformationProcess(process.Handle, 0, ref information, Marshal.SizeOf(information), out _);
        if (status != 0)
        {
            throw new Win32Exception(status);
        }

        return information.InheritedFromUniqueProcessId.ToInt32();
    }

    private class InjectedProcess : IInjectedProcess
    {
        public InjectedProcess(Process process)
        {
            Process = process;
            ProcessId = process.Id;
            ProcessName = process.ProcessName;
            try
            {
                MainModuleFileName = process.MainModule?.FileName ?? string.Empty;
            }
            catch (Exception)
            {
                MainModuleFileName = string.Empty;
            }
        }

        public Process Process { get; }

        public int ProcessId { get; }

        public string ProcessName { get; }

        public string MainModuleFileName { get; }
    }
}
