using System;
using System.Runtime.InteropServices;
using System.Text;

namespace RaltaRix.Interop.External.Windows
{
    /// <summary>
    /// Functions of shlwapi.dll: a program found on the search path, and the program a file type opens with.
    /// </summary>
    public static class SHLWAPI
    {
        private const string SHLWAPI_DLL = "shlwapi.dll";

        /// <summary>
        /// Looks for the file named in pszFile on the search path (and in otherDirs); on success pszFile holds its full path.
        /// </summary>
        [DllImport(SHLWAPI_DLL, CharSet = CharSet.Unicode, SetLastError = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool PathFindOnPath([In, Out] StringBuilder pszFile, [In] string[] otherDirs);

        /// <summary>
        /// Reads what the file association of pszAssoc (an extension) holds for the verb pszExtra; pcchOut takes the length.
        /// </summary>
        [DllImport(SHLWAPI_DLL, CharSet = CharSet.Unicode)]
        public static extern uint AssocQueryString(ASSOCF flags, ASSOCSTR str, string pszAssoc, string pszExtra, [Out] StringBuilder pszOut, ref int pcchOut);
    }

    /// <summary>
    /// The flags of AssocQueryString.
    /// </summary>
    [Flags]
    public enum ASSOCF
    {
        NONE = 0x00000000,
    }

    /// <summary>
    /// What AssocQueryString reads of a file association.
    /// </summary>
    public enum ASSOCSTR
    {
        EXECUTABLE = 2,
    }
}
