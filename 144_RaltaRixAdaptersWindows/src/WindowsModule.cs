using System.IO;
using System.ComponentModel;
using System.Diagnostics;

namespace RaltaRix.Adapters.Windows;

/// <summary>
/// A windows specific implementation of a target for remote Windows modules.
/// </summary>
[TargetDescription(0, "Handle", "Handle", "{0:X8}")]
[TargetDescription(1, "Name", "Name")]
[TargetDescription(2, "Version", "FileVersion")]
[TargetDescription(3, "Process", "Process")]
[TargetDescription(4, "Path", "FileName")]
public class WindowsModule : Target, IWindowsModule
{
	/// <summary>
	/// The null-forgiving initial values hold only until Initialize runs. Reading Process,
	/// FileName, FileVersion or Name before then yields null.
	/// </summary>
	private IWindowsProcess mProcess = null!;
	private ModuleLoadInfo mModuleInfo;
	private string mFileName = null!;
	private Version mFileVersion = null!;
	private string mName = null!;

	/// <summary>
	/// Always null: a module reports no parent target.
	/// </summary>
	public override ITarget? ParentTarget
	{
		[DebuggerStepThrough]
		get => null;
	}

	/// <summary>
	/// Initialize the module.
	/// </summary>
	/// <param name="process">The process that owns the module.</param>
	/// <param name="loadInfo">The module load information.</param>
	public void Initialize(IWindowsProcess process, ModuleLoadInfo loadInfo)
	{
		mProcess = process;
		mModuleInfo = loadInfo;
		// Keeps only the file name part. For example, a path ending in kernel32.dll gives the name
		// "kernel32.dll".
		mName = System.IO.Path.GetFileName(mModuleInfo.fullName);
		mFileName = mModuleInfo.fullName;

		// The path is checked on the local machine, so a module whose file cannot be found there
		// gets the fallback version.
		if (File.Exists(mFileName))
		{
			var info = FileVersionInfo.GetVersionInfo(mFileName);
			// Builds the version from all four file version parts, so 10, 0, 19041 and 1 become
			// 10.0.19041.1.
			mFileVersion = new Version(info.FileMajorPart, info.FileMinorPart,
				info.FileBuildPart, info.FilePrivatePart);
		}
		else
		{
			mFileVersion = new Version(0, 0, 0, 0);
		}
	}

	/// <summary>
	/// The memory address where the module was loaded.
	/// </summary>
	public ulong BaseAddress => mModuleInfo.baseOfCode.Value;

	/// <summary>
	/// The memory address where the entry point begins.
	/// </summary>
	public ulong EntryPoint => mModuleInfo.entryPoint.Value;

	/// <summary>
	/// The file used to load the module.
	/// </summary>
	public string? FileName => mFileName;

	/// <summary>
	/// The module file version.
	/// </summary>
	public Version? FileVersion => mFileVersion;

	/// <summary>
	/// The module handle.
	/// </summary>
	public ulong Handle => mModuleInfo.hModule.Value;

	/// <summary>
	/// The in memory size of the loaded module.
	/// </summary>
	public ulong MemorySize => mModuleInfo.moduleSize.Value;

	/// <summary>
	/// The name of the module.
	/// </summary>
	[Browsable(true)]
	public override string? Name => mName;

	/// <summary>
	/// The text of the module - not applicable for modules.
	/// </summary>
	[Browsable(false)]
	public override string? Text => string.Empty;

	/// <summary>
	/// The native type name.
	/// </summary>
	public override string? NativeTypeName => GetType().ToString();

	/// <summary>
	/// The object id.
	/// </summary>
	public override string? ObjectId => "Module:" + Name;

	/// <summary>
	/// The process that owns the module.
	/// </summary>
	public IWindowsProcess Process => mProcess;

	/// <summary>
	/// Returns a string representing the module.
	/// </summary>
	/// <returns>The module name.</returns>
	public override string? ToString() => Name;
}
