using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Torrovio.Interop
{
    /// <summary>
    /// A native library loaded with LoadLibrary, whose exports are handed out as delegates; Dispose frees it.
    /// </summary>
    public sealed class UnmanagedLibrary : IDisposable
    {
        private IntPtr mHandle;

        private UnmanagedLibrary(IntPtr handle, string path)
        {
            mHandle = handle;
            Path = path;
        }

        public string Path { get; private set; }

        /// <summary>
        /// Loads <paramref name="fileName"/> from the folder of <paramref name="assembly"/>.
        /// </summary>
        public static void LoadNativeLibrary(Assembly assembly, string fileName, out UnmanagedLibrary library)
        {
            if (assembly == null) throw new ArgumentNullException(nameof(assembly));
            LoadNativeLibrary(System.IO.Path.GetDirectoryName(assembly.Location), fileName, out library);
        }

        /// <summary>
        /// Loads <paramref name="fileName"/> from <paramref name="directory"/>.
        /// </summary>
        /// <exception cref="FileNotFoundException">There is no such file.</exception>
        /// <exception cref="Win32Exception">The file cannot be loaded.</exception>
        public static void LoadNativeLibrary(string directory, string fileName, out UnmanagedLibrary library)
        {
            if (string.IsNullOrEmpty(fileName)) throw new ArgumentNullException(nameof(fileName));

            var path = string.IsNullOrEmpty(directory) ? fileName : System.IO.Path.Combine(directory, fileName);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException($"Native library '{fileName}' was not found.", path);
            }

            var handle = LoadLibrary(path);
            if (handle == IntPtr.Zero)
            {
                throw new Win32Exception(Marshal.GetLastWin32Error(), $"Native library '{path}' could not be loaded.");
            }
            library = new UnmanagedLibrary(handle, path);
        }

        /// <summary>
        /// The export <paramref name="functionName"/> as a delegate of type <typeparamref name="TDelegate"/>.
        /// </summary>
        /// <exception cref="EntryPointNotFoundException">The library has no such export.</exception>
        public TDelegate GetUnmanagedFunction<TDelegate>(string functionName) where TDelegate : class
        {
            if (mHandle == IntPtr.Zero) throw new ObjectDisposedException(nameof(UnmanagedLibrary));

            var address = GetProcAddress(mHandle, functionName);
            if (address == IntPtr.Zero)
            {
                throw new EntryPointNotFoundException($"'{functionName}' is not exported by '{Path}'.");
            }
            return Marshal.GetDelegateForFunctionPointer(address, typeof(TDelegate)) as TDelegate;
        }

        public void Dispose()
        {
            if (mHandle != IntPtr.Zero)
            {
                FreeLibrary(mHandle);
                mHandle = IntPtr.Zero;
            }
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern IntPtr LoadLibrary(string fileName);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi, SetLastError = true, BestFitMapping = false)]
        private static extern IntPtr GetProcAddress(IntPtr module, string procName);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr module);
    }
}
