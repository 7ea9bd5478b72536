using System;
using System.Text;
using System.Runtime.InteropServices;

namespace RaltaRix.Utils
{
    /// <summary>
    /// Flags used when querying the global assembly cache.
    /// </summary>
    [Flags]
    internal enum AssemblyCacheFlags
    {
        /// <summary>
        /// GAC is 2; no other cache flag is declared here.
        /// </summary>
        GAC = 2,
    }

    /// <summary>
    /// Result of uninstalling an assembly from the global assembly cache.
    /// </summary>
    public enum AssemblyCacheUninstallDisposition
    {
        /// <summary>
        /// Unknown is 0, the value an unset disposition holds, so check the returned status code
        /// before the disposition.
        /// </summary>
        Unknown = 0,
        Uninstalled = 1,
        StillInUse = 2,
        AlreadyUninstalled = 3,
        DeletePending = 4,
        HasInstallReference = 5,
        ReferenceNotFound = 6,
    }

    /// <summary>
    /// Flags used when installing an assembly into the global assembly cache.
    /// </summary>
    public enum AssemblyCommitFlags
    {
        Default = 1,
        Force = 2,
    }

    /// <summary>
    /// Information about an assembly in the global assembly cache.
    /// </summary>
    internal struct AssemblyInfo
    {
        /// <summary>
        /// Struct fields are laid out sequentially by default, so this order and these types must
        /// match the native structure. Reordering the fields or changing a width corrupts every
        /// field after it.
        /// </summary>
        public int cbAssemblyInfo;
        public int assemblyFlags;
        public long assemblySizeInKB;
        [MarshalAs(UnmanagedType.LPWStr)]
        public string currentAssemblyPath;
        public int cchBuf;
    }

    /// <summary>
    /// Parts to include in an assembly display name.
    /// </summary>
    [Flags]
    internal enum AssemblyNameDisplayFlags
    {
        VERSION = 1,
        CULTURE = 2,
        PUBLIC_KEY_TOKEN = 4,
        PROCESSORARCHITECTURE = 32,
        RETARGETABLE = 128,
        /// <summary>
        /// ALL = 1|2|4|32|128 = 167; the unlisted bits 8, 16 and 64 are never set.
        /// </summary>
        ALL = VERSION | CULTURE | PUBLIC_KEY_TOKEN | PROCESSORARCHITECTURE | RETARGETABLE,
    }

    /// <summary>
    /// Category of a build message.
    /// </summary>
    public enum BuildCategory
    {
        Error,
        Warning,
    }

    /// <summary>
    /// Origin of a build message.
    /// </summary>
    public enum BuildOrigin
    {
        Compiler,
        Deployment,
    }

    /// <summary>
    /// Formats that can be placed on the clipboard.
    /// </summary>
    [Flags]
    public enum ClipboardFormat
    {
        /// <summary>
        /// Flags combine, e.g. ASCIITabDelimited|XML = 5. Undefined (0) means no format.
        /// </summary>
        Undefined = 0,
        ASCIITabDelimited = 1,
        ASCIICommaDelimited = 2,
        XML = 4,
    }

    internal enum CreateAssemblyNameObjectFlags
    {
        CANOF_DEFAULT = 0,
        /// <summary>
        /// CANOF_PARSE_DISPLAY_NAME makes the name string be parsed as a full display name, with
        /// version, culture and key token.
        /// </summary>
        CANOF_PARSE_DISPLAY_NAME = 1,
    }

    /// <summary>
    /// Summary information fields of a file.
    /// </summary>
    public enum FileSummaryField
    {
        Author,
        Comments,
        RevisionNumber,
        Subject,
        Title,
    }

    /// <summary>
    /// Supported .NET Framework versions.
    /// </summary>
    public enum FrameworkVersion
    {
        /// <summary>
        /// Values are implicit (v4 = 0, v45 = 1, v46 = 2); append new members so stored values stay
        /// the same.
        /// </summary>
        v4,
        v45,
        v46,
    }

    /// <summary>
    /// IUnknown-based COM interfaces dispatch by method position, so the declaration order must
    /// match the native slot order; never reorder, insert or remove members.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("e707dcde-d1cd-11d2-bab9-00c04f8eceae")]
    internal interface IAssemblyCache
    {
        /// <summary>
        /// PreserveSig returns the HRESULT as an int instead of throwing, so every caller must
        /// check it.
        /// </summary>
        [PreserveSig]
        int UninstallAssembly(int flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName, InstallReference refData, out AssemblyCacheUninstallDisposition disposition);

        [PreserveSig]
        int QueryAssemblyInfo(int flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName, ref AssemblyInfo assemblyInfo);

        /// <summary>
        /// The Reserved members only hold their slots; removing one shifts every later call to the
        /// wrong method.
        /// </summary>
        [PreserveSig]
        int Reserved(int flags, IntPtr pvReserved, out object ppAsmItem, [MarshalAs(UnmanagedType.LPWStr)] string assemblyName);

        [PreserveSig]
        int Reserved(out object ppAsmScavenger);

        [PreserveSig]
        int InstallAssembly(int flags, [MarshalAs(UnmanagedType.LPWStr)] string assemblyFilePath, InstallReference refData);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("21b8916c-f28e-11d2-a473-00c04f8ef448")]
    internal interface IAssemblyEnum
    {
        [PreserveSig]
        int GetNextAssembly(IntPtr pvReserved, out IAssemblyName ppName, int flags);

        [PreserveSig]
        int Reset();

        [PreserveSig]
        int Clone(out IAssemblyEnum ppEnum);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("CD193BC0-B4BC-11d2-9833-00C04FC31D2E")]
    internal interface IAssemblyName
    {
        [PreserveSig]
        int SetProperty(int PropertyId, IntPtr pvProperty, int cbProperty);

        [PreserveSig]
        int GetProperty(int PropertyId, IntPtr pvProperty, ref int pcbProperty);

        [PreserveSig]
        int Finalize();

        /// <summary>
        /// pccDisplayName carries the buffer capacity in and the needed length back out.
        /// </summary>
        [PreserveSig]
        int GetDisplayName(StringBuilder pDisplayName, ref int pccDisplayName, int displayFlags);

        [PreserveSig]
        int Reserved(ref Guid guid, object obj1, object obj2, string string1, long llFlags, IntPtr pvReserved, int cbReserved, out IntPtr ppv);

        [PreserveSig]
        int GetName(ref int pccBuffer, StringBuilder pwzName);

        [PreserveSig]
        int GetVersion(out int versionHi, out int versionLow);

        [PreserveSig]
        int IsEqual(IAssemblyName pAsmName, int cmpFlags);

        [PreserveSig]
        int Clone(out IAssemblyName pAsmName);
    }

    /// <summary>
    /// Handle to a busy dialog shown while a long operation runs.
    /// </summary>
    public interface IBusyDialogHandler : IDisposable
    {
        /// <summary>
        /// Gets or sets the message shown in the dialog.
        /// </summary>
        string Message { get; set; }

        /// <summary>
        /// Closes the dialog.
        /// </summary>
        void CloseDialog();
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("56b1a988-7c0c-4aa2-8639-c3eb5a90226f")]
    internal interface IInstallReferenceEnum
    {
        [PreserveSig]
        int GetNextInstallReferenceItem(out IInstallReferenceItem ppRefItem, int flags, IntPtr pvReserced);
    }

    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    [Guid("582dac66-e678-449f-aba6-6faaec8a9394")]
    internal interface IInstallReferenceItem
    {
        [PreserveSig]
        int GetReference(out IntPtr pRefData, int flags, IntPtr pvReserced);
    }

    internal delegate void InternalAsyncCallDelegate(MethodPackage methodPackage);

    public delegate object MethodDelegate(object infoObject);

    /// <summary>
    /// Status codes returned by the network management functions.
    /// </summary>
    public enum NET_API_STATUS : uint
    {
        /// <summary>
        /// The values are not in ascending order and do not form one range; compare against
        /// NERR_Success rather than by range.
        /// </summary>
        NERR_Success = 0,
        NERR_InvalidComputer = 2351,
        NERR_NotPrimary = 2226,
        NERR_SpeGroupOp = 2234,
        NERR_LastAdmin = 2452,
        NERR_BadPassword = 2203,
        NERR_PasswordTooShort = 2245,
        NERR_UserNotFound = 2221,
        ERROR_ACCESS_DENIED = 5,
        ERROR_NOT_ENOUGH_MEMORY = 8,
        ERROR_INVALID_PARAMETER = 87,
        ERROR_INVALID_NAME = 123,
        ERROR_INVALID_LEVEL = 124,
        ERROR_MORE_DATA = 234,
        ERROR_SESSION_CREDENTIAL_CONFLICT = 1219,
    }

    /// <summary>
    /// Domain join status of a computer.
    /// </summary>
    public enum NetJoinStatus
    {
        /// <summary>
        /// Implicit values 0–3; reordering changes the meaning of any value taken from native code.
        /// </summary>
        NetSetupUnknownStatus,
        NetSetupUnjoined,
        NetSetupWorkgroupName,
        NetSetupDomainName,
    }
}
