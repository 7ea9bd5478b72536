/*
 * Entry point of the native messaging host process: it installs an assembly resolver, then either
 * applies tracing options from the command line and exits, or starts the browser-facing host. The
 * browser path initializes diagnostics and the three interop layers with one stream id, sets
 * camel-case JSON defaults for the whole process, and works out the browser type from the first
 * argument. It then signals a named event the other side waits on, and initializes and runs the
 * MessagingHost singleton until it stops. WMI helpers walk the parent-process chain to tell an
 * Edge-launched host from a Chrome one. sPNFAssembliesInitialized records whether the interop
 * layer came up, which decides how Main reports a failure.
 */
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Management;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using RaltaRix.Adapters.Web.Universal.Service;
using RaltaRix.Diagnostics;
using RaltaRix.Updater;
using Torrovio.Interop;
using Torrovio.Core.Shared.Services;
using Torrovio.Web.MessagingHost.Messaging;
using Torrovio.Xray;

namespace Torrovio.Web.MessagingHost
{
    public class Program
    {
        private const string ClassName = "Program";
        /// <summary>
        /// Holds MessagingHost.Instance once BrowserLaunchStart reaches it; it stays null on the
        /// command-line path.
        /// </summary>
        private static MessagingHost sMessagingHost;
        /// <summary>
        /// Name of the event signalled before the host initializes; only GetBrowserType sets it, so
        /// GetBrowserType must run before BrowserLaunchStart opens the event.
        /// </summary>
        private static string sExtensionsWarningMhStartEvent;
        /// <summary>
        /// Set true only after all three interop layers initialize; Main uses it to decide whether
        /// a failure is traced or written to the console with exit code 1.
        /// </summary>
        private static bool sPNFAssembliesInitialized;

        public static int Main(string[] args)
        {
            const string methodName = ClassName + ".Main";

            try
            {
                // With /resolver anywhere in the arguments, a modal box halts startup before the
                // resolver is installed, so a debugger can attach first.
                if (args != null && args.Contains("/resolver", StringComparer.OrdinalIgnoreCase))
                {
                    System.Windows.Forms.MessageBox.Show("Waiting for debugger to attach...", "Assembly Resolver",
                        MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                // The resolver stays in scope for the whole run and is disposed when Run returns
                // or throws.
                using (new BrowserExtensionProductAssemblyResolver("BrowserExtension", "NativeFoundation"))
                {
                    Run(args);
                }
            }
            catch (Exception exc)
            {
                // Once interop is up, exceptions are traced and Main still returns 0; only a
                // failure before that point returns 1.
                if (sPNFAssembliesInitialized)
                {
                    Tracing.TraceException(exc);
                }
                else
                {
                    Console.WriteLine($"{methodName}: {exc.GetType().Name} while running.  TorrovioNativeFoundation was not found and is required to run this application");
                    return 1;
                }
            }

            return 0;
        }

        /// <summary>
        /// NoInlining keeps Run a separate JIT unit, so the types Run and its callees reference are
        /// not loaded while Main itself is compiled, before the resolver exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Run(string[] args)
        {
            // A -tracing first argument makes CommandLineStart return true and the browser host
            // never starts; -infix-name only fills infixName and falls through to the browser
            // path.
            if (!CommandLineStart(args, out string infixName))
            {
                BrowserLaunchStart(args, infixName);
            }
        }

        /// <summary>
        /// Method to start when launched from any browser.
        /// </summary>
        /// <param name="args">The command-line arguments.</param>
        private static void BrowserLaunchStart(string[] args, string infixName)
        {
            const string methodName = "Program.BrowserLaunchStart";

            try
            {
                Diagnostic.Initialize();

                IServiceContainer container = new ServiceContainer();
                container.AddService(typeof(global::RaltaRix.TypeManagement.IExtendedTypeResolutionService), new global::RaltaRix.TypeManagement.TypeResolutionService(container));
                container.AddService(typeof(IProductSearchPathService),
                    new ProductSearchPathService());

                // The same stream id is passed to all three interop initializers.
                string stdInStreamId = "\\";
                ScoutInterop.Initialize(stdInStreamId);
                SharedMemoryInterop.Initialize(stdInStreamId);
                IpcInterop.Initialize(stdInStreamId);
                sPNFAssembliesInitialized = true;

                // Process-wide defaults: properties serialize in camelCase, and date-like strings
                // stay strings instead of being converted to DateTime values.
                JsonConvert.DefaultSettings = () => new JsonSerializerSettings
                {
                    ContractResolver = new CamelCasePropertyNamesContractResolver(),
                    DateParseHandling = DateParseHandling.None
                };

                sMessagingHost = MessagingHost.Instance;

                // GetBrowserType also sets the start event's name, which the OpenExisting call
                // below relies on.
                BrowserType browserType = GetBrowserType(args);

                if (browserType == BrowserType.Electron)
                {
                    // For Electron the second argument is read as the Electron process id; a
                    // missing or non-numeric value leaves ElectronProcessId untouched.
                    string electronProcessId = args.Length > 1 ? args[1].ToLower() : null;
                    if (electronProcessId != null)
                    {
                        if (int.TryParse(electronProcessId, out var myProcessId))
                        {
                            MessagingHost.Instance.ElectronProcessId = myProcessId;
                        }
                    }
                }

                // Let the extension know that it is OK to start MessagingHostManager.  This must be done
                // first before initializing the messaging host.  We do this to avoid the extension for
                // becoming unresponsive.
                //
                // Also, we started to prevent a race condition from occuring where the native code would
                // occasionally start before this managed code.
                //
                try
                {
                    EventWaitHandle extensionSynchEvent = EventWaitHandle.OpenExisting(sExtensionsWarningMhStartEvent);
                    extensionSynchEvent.Set();
                }
                catch
                {
                    // Ignore errors here.  The MH should start even if it cannot synchronize.
                }

                // An infix name from -infix-name wins; otherwise the browser type's enum name is
                // used, e.g. Chrome.
                if (string.IsNullOrEmpty(infixName))
                    infixName = browserType.ToString();
                sMessagingHost.Initialize(browserType, infixName);
                Tracing.TraceInfo(methodName, "MessagingHost initialized");

                // Run blocks until the host is signalled to stop; the lines after it are shutdown
                // handling.
                sMessagingHost.Run();

                if (MessagingHost.Instance.Is19_1Running)
                {
                    // We need to send a 0-byte header message to foce Chrome/Edge to close the
                    // 19.1 Id'ed process because the 22.1 MH just got shutdown...
                    Tracing.TraceError(
                        "Stopping 19.1 MH via a 0-byte header message since TorrovioBrowserExtension MH is stopping...");

                    MessagingHost.Instance.MessagingHost19_1.Stop();
                }

                Tracing.TraceInfo(methodName, "MessagingHost was signaled to stop by Chrome");
            }

            catch (Exception exc)
            {
                // Any failure after diagnostics start is traced here, so the exiting message is
                // still logged and Main returns 0.
                Tracing.TraceException(exc);
            }
            Tracing.TraceInfo(methodName, "MessagingHost exiting");
        }

        /// <summary>
        /// Gets an object from a running process.
        /// </summary>
        /// <param name="objectName">The name of the object to get; e.g. ParentProcessId.</param>
        /// <param name="processId">The process to get the object from.</param>
        /// <param name="scope">The optional scope for the query</param>
        /// <returns></returns>
        public static object GetObjectFromProcess(string objectName, int processId, string scope = null)
        {
            const string methodName = ClassName + ".GetObjectFromProcess";
            var query = string.Empty;
            ManagementObjectSearcher searcher = null;
            try
            {
                // Builds a WMI query for one property of the Win32_Process row with a matching
                // ProcessId, e.g. SELECT ParentProcessId FROM Win32_Process WHERE ProcessId =
                // 4242.
                query = string.Format("SELECT {0} FROM Win32_Process WHERE ProcessId = {1}", objectName, processId);
                // Without a scope the searcher uses its default namespace; GetParentProcessId
                // passes root\CIMV2 explicitly.
                searcher = scope == null ? new ManagementObjectSearcher(query) : new ManagementObjectSearcher(scope, query);
                var results = searcher?.Get().GetEnumerator();
                if (results != null)
                {
                    // Only the first matching row is read, since a process id matches at most one
                    // Win32_Process.
                    results.MoveNext();
                    var queryObj = results.Current;
                    if (queryObj != null)
                    {
                        return queryObj[objectName];
                    }
                }
            }
            catch (Exception e)
            {
                var scopeText = scope == null ? string.Empty : "in scope " + scope;
                Tracing.TraceError(methodName, "Unable to get object " + objectName + " " + string.Format("from process {0} ", processId) +
                                               "with query " + query + " " + scopeText + ": " + e.Message);
            }
            finally
            {
                // The searcher is disposed on every path, including the early return inside the
                // try.
                if (searcher != null)
                    searcher.Dispose();
            }
            // Null means no matching row or property value was found, or the query failed.
            return null;
        }
        /// <summary>
        /// Returns 0 when the parent cannot be found, which GetBrowserProcessInfo treats as the end
        /// of the ancestor chain.
        /// </summary>
        private static int GetParentProcessId(int processId)
        {
            const string methodName = ClassName + ".GetParentProcessId";
            var parentProcessId = 0;

            try
            {
                var result = GetObjectFromProcess("ParentProcessId", processId, @"root\CIMV2");
                if (result != null)
                {
                    // WMI reports ParentProcessId as an unsigned 32-bit value, so the boxed result
                    // is unboxed as uint before converting.
                    parentProcessId = Convert.ToInt32((uint)result);
                    Tracing.TraceInfo(methodName, string.Format("Child => Parent: {0} => {1}",
                        processId, parentProcessId));
                }
            }
            catch (Exception e)
            {
                Tracing.TraceError(methodName, string.Format("Unable to find parent process ID for process {0}: {1}", processId, e.Message));
            }

            return parentProcessId;
        }

        /// <summary>
        /// Gets the parent browser process ID.
        /// </summary>
        /// <param name="browserPid">The browser process ID.</param>
        /// <param name="browserType">The browser type.</param>
        /// <returns></returns>
        public static bool GetBrowserProcessInfo(out int browserPid, out BrowserType? browserType)
        {
            const string methodName = ClassName + ".GetBrowserProcessInfo";
            browserType = null;

            try
            {
                // Walks upward from this process's parent, e.g. host 300 -> cmd 200 -> chrome 100
                // stops at 100 with Chrome, so an intermediate launcher does not hide the browser.
                var processId = System.Diagnostics.Process.GetCurrentProcess().Id;

                // browserPid acts as the loop iterator 
                browserPid = GetParentProcessId(processId);
                while (browserPid != 0)
                {
                    // GetProcessById throws if the ancestor has already exited; the catch then
                    // reports failure.
                    var parentProcess = System.Diagnostics.Process.GetProcessById(browserPid);
                    if (string.Compare(parentProcess.ProcessName, "chrome",
                        StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        browserType = BrowserType.Chrome;
                        return true;
                    }

                    if (string.Compare(parentProcess.ProcessName, "msedge",
                        StringComparison.InvariantCultureIgnoreCase) == 0)
                    {
                        browserType = BrowserType.Edge;
                        return true;
                    }

                    browserPid = GetParentProcessId(browserPid);
                }
            }
            catch (Exception e)
            {
                Tracing.TraceError(methodName,
                    string.Format("{0} while attempting to get the browser type and ancestor process Id: {1}", e.GetType(),
                        e.Message));
            }

            // Every failure path, including reaching the top of the chain, reports pid 0 and
            // false.
            browserPid = 0;
            return false;
        }


        /// <summary>
        /// Determines whether the messaging host is Edge's.
        /// </summary>
        /// <returns></returns>
        private static bool IsEdgeMessagingHost()
        {
            // Walks the process tree again on each call.
            var result = GetBrowserProcessInfo(out var browserPid, out var browserType);
            return result && browserType == BrowserType.Edge;
        }


        /// <summary>
        /// Gets the type of the browser.
        /// </summary>
        /// <param name="args">The arguments.</param>
        /// <returns></returns>
        private static BrowserType GetBrowserType(string[] args)
        {
            BrowserType browserType;
            // Only the first argument is inspected, lowercased; Edge also passes a
            // chrome-extension origin, hence the process check, and anything other than electron
            // or such an origin defaults to Chrome.
            var arg = args.Length > 0 ? args[0].ToLower() : null;
            if (arg != null && arg.Equals("electron"))
            {
                browserType = BrowserType.Electron;
            }
            else if (arg != null && arg.StartsWith("chrome-extension"))
            {
                // Look to see if we are Edge's Messaging Host. Return BrowserType.Edge if we are or BrowserType.Chrome otherwise
                browserType = IsEdgeMessagingHost() ? BrowserType.Edge : BrowserType.Chrome;
            }
            else
            {
                browserType = BrowserType.Chrome;
            }

            // e.g. Edge yields torrovio_Edge_MessagingHostStart; OpenExisting in
            // BrowserLaunchStart finds the event only if it was created under this exact name.
            sExtensionsWarningMhStartEvent = $"torrovio_{browserType}_MessagingHostStart";

            return browserType;
        }

        private static bool CommandLineStart(string[] args, out string infixName)
        {
            var cmdLineStart = false;
            infixName = string.Empty;
            if (args.Length > 0 && !string.IsNullOrEmpty(args[0]))
            {
                // Splits at colons: the text before the first is the option and the next piece its
                // value, e.g. -infix-name:Foo gives Foo; text after a second colon is dropped.
                var splitter = args[0].Split(':');

                var options = splitter[0];

                // Unrecognized options leave both outputs at their defaults, so the browser path
                // starts with no infix name.
                switch (options.ToLower())
                {
                    case "-tracing":
                        cmdLineStart = true;
                        if (splitter.Length > 1 && !string.IsNullOrEmpty(splitter[1]))
                            TraceOptions.SetTraceOptions(splitter[1]);
                        break;
                    case "-infix-name":
                        if (splitter.Length > 1)
                            infixName = splitter[1];
                        break;
                }
            }
            return cmdLineStart;
        }
    }
}
