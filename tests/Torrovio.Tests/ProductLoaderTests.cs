using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Xunit;

namespace Torrovio.Tests
{
    /// <summary>
    /// Starts the built product loader under Mono (on the Xvfb display the test run has), with the
    /// Updater product pointing at the loader's folder and the products a test lays out in a temp folder.
    /// </summary>
    public class ProductLoaderTests : IDisposable
    {
        private readonly string mTemp = Path.Combine(Path.GetTempPath(), "loader-" + Guid.NewGuid().ToString("N"));
        private readonly StringBuilder mErrors = new StringBuilder();

        public ProductLoaderTests() => Directory.CreateDirectory(mTemp);

        public void Dispose() => Directory.Delete(mTemp, true);

        [Fact]
        public void NoProductInstalledReportsItAndExitsMinus30()
        {
            using var loader = Start("--noSplash", null);

            // The loader shows "Runtime product is not installed..." and waits for the box to be closed.
            IntPtr box = X11.WaitForWindow("Error", TimeSpan.FromSeconds(30));
            Assert.True(box != IntPtr.Zero, mErrors.ToString());
            X11.Close(box);

            Assert.True(loader.WaitForExit(30000));
            Assert.Equal(-30, (int)(sbyte)loader.ExitCode);
            Assert.Contains("Product Runtime is not installed", mErrors.ToString());
        }

        [Fact]
        public void LaunchesTheManifestExecutableWithItsArgumentsAndTheArgsText()
        {
            string product = MakeProduct("{ \"Product\": \"Notes\", \"Version\": \"1.2.0.0\", \"LaunchExe\": \"notes.sh\", \"LaunchArgs\": \"--from-manifest\" }");
            string passed = Path.Combine(product, "passed.txt");

            using var loader = Start("-p Notes --noSplash --args \"a b\" c", product);
            Assert.True(loader.WaitForExit(30000));
            Assert.True(loader.ExitCode == 0, mErrors.ToString());

            for (int i = 0; i < 100 && !File.Exists(passed); i++)
            {
                Thread.Sleep(100);
            }
            Thread.Sleep(200);
            Assert.Equal(new[] { "--from-manifest", "a b", "c" }, File.ReadAllLines(passed));
        }

        [Fact]
        public void ManifestWithoutLaunchExeExitsMinus30()
        {
            string product = MakeProduct("{ \"Product\": \"Notes\", \"Version\": \"1.2.0.0\" }");

            using var loader = Start("-p Notes --noSplash", product);
            Assert.True(loader.WaitForExit(30000));
            Assert.Equal(-30, (int)(sbyte)loader.ExitCode);
        }

        [Fact]
        public void BadVersionExitsMinus20()
        {
            using var loader = Start("-p Notes --noSplash --version 1.x", null);
            Assert.True(loader.WaitForExit(30000));
            Assert.Equal(-20, (int)(sbyte)loader.ExitCode);
        }

        /// <summary>
        /// A product folder: its manifest and a script standing for its executable, which writes the
        /// arguments it was passed, one a line, to passed.txt beside it.
        /// </summary>
        private string MakeProduct(string manifest)
        {
            string product = Path.Combine(mTemp, "Notes");
            Directory.CreateDirectory(product);
            File.WriteAllText(Path.Combine(product, "version.manifest"), manifest);
            string script = Path.Combine(product, "notes.sh");
            File.WriteAllText(script, "#!/bin/sh\nprintf '%s\\n' \"$@\" > \"$(dirname \"$0\")/passed.txt\"\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            return product;
        }

        private Process Start(string arguments, string notesPath)
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory;
            string configuration = Path.GetFileName(Path.GetDirectoryName(testDir.TrimEnd('/')));
            string root = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", ".."));
            string loaderDir = Path.Combine(root, "programs", "ProductLoader", "bin", configuration, "net48");

            var info = new ProcessStartInfo("mono", Path.Combine(loaderDir, "ProductLoader.exe") + " " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            foreach (DictionaryEntry variable in Environment.GetEnvironmentVariables())
            {
                if (((string)variable.Key).StartsWith("TORROVIO_", StringComparison.OrdinalIgnoreCase))
                {
                    info.EnvironmentVariables.Remove((string)variable.Key);
                }
            }
            info.EnvironmentVariables["TORROVIO_PRODUCT_Updater"] = loaderDir;
            info.EnvironmentVariables["HOME"] = mTemp;
            if (notesPath != null)
            {
                info.EnvironmentVariables["TORROVIO_PRODUCT_Notes"] = notesPath;
            }
            var process = Process.Start(info);
            process.ErrorDataReceived += (sender, e) => { lock (mErrors) mErrors.AppendLine(e.Data); };
            process.BeginErrorReadLine();
            return process;
        }

        /// <summary>
        /// Finds a top-level window of the X display by its title and asks it to close, as a window
        /// manager's close button does.
        /// </summary>
        private static class X11
        {
            private const string LIB = "libX11.so.6";

            [DllImport(LIB)] private static extern IntPtr XOpenDisplay(string name);
            [DllImport(LIB)] private static extern int XCloseDisplay(IntPtr display);
            [DllImport(LIB)] private static extern IntPtr XDefaultRootWindow(IntPtr display);
            [DllImport(LIB)] private static extern int XQueryTree(IntPtr display, IntPtr window, out IntPtr root, out IntPtr parent, out IntPtr children, out int count);
            [DllImport(LIB)] private static extern int XFetchName(IntPtr display, IntPtr window, out IntPtr name);
            [DllImport(LIB)] private static extern int XFree(IntPtr data);
            [DllImport(LIB)] private static extern IntPtr XInternAtom(IntPtr display, string name, bool onlyIfExists);
            [DllImport(LIB)] private static extern int XSendEvent(IntPtr display, IntPtr window, bool propagate, IntPtr mask, ref ClientMessage message);
            [DllImport(LIB)] private static extern int XFlush(IntPtr display);

            [StructLayout(LayoutKind.Sequential)]
            private struct ClientMessage
            {
                public int Type;
                public IntPtr Serial;
                public int SendEvent;
                public IntPtr Display;
                public IntPtr Window;
                public IntPtr MessageType;
                public int Format;
                public IntPtr Data0, Data1, Data2, Data3, Data4;
                [MarshalAs(UnmanagedType.ByValArray, SizeConst = 12)] public IntPtr[] Pad;
            }

            public static IntPtr WaitForWindow(string title, TimeSpan timeout)
            {
                var watch = Stopwatch.StartNew();
                while (watch.Elapsed < timeout)
                {
                    IntPtr display = XOpenDisplay(null);
                    try
                    {
                        XQueryTree(display, XDefaultRootWindow(display), out _, out _, out IntPtr children, out int count);
                        for (int i = 0; i < count; i++)
                        {
                            IntPtr window = Marshal.ReadIntPtr(children, i * IntPtr.Size);
                            if (XFetchName(display, window, out IntPtr name) != 0 && name != IntPtr.Zero)
                            {
                                bool found = Marshal.PtrToStringAnsi(name) == title;
                                XFree(name);
                                if (found)
                                {
                                    return window;
                                }
                            }
                        }
                        if (children != IntPtr.Zero)
                        {
                            XFree(children);
                        }
                    }
                    finally
                    {
                        XCloseDisplay(display);
                    }
                    Thread.Sleep(200);
                }
                return IntPtr.Zero;
            }

            public static void Close(IntPtr window)
            {
                IntPtr display = XOpenDisplay(null);
                var message = new ClientMessage
                {
                    Type = 33, // ClientMessage
                    Window = window,
                    MessageType = XInternAtom(display, "WM_PROTOCOLS", false),
                    Format = 32,
                    Data0 = XInternAtom(display, "WM_DELETE_WINDOW", false),
                    Pad = new IntPtr[12]
                };
                XSendEvent(display, window, false, IntPtr.Zero, ref message);
                XFlush(display);
                XCloseDisplay(display);
            }
        }
    }
}
