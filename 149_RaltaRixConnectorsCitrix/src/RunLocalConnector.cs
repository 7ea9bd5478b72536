/*
 * Starts the runtime application as a local child process with the context's command line and
 * reports the outcome through the base class's logon and failure callbacks. A process that is
 * still running after half a second counts as logged on. One that exits within that time counts as
 * a failed connection.
 */
using System;
using System.Diagnostics;
using Torrovio.RaltaRix.Citrix;
using Torrovio.RaltaRix.Services;
using Torrovio.Shared;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;

namespace RaltaRix.Connectors.Citrix
{
	public class RunLocalConnector: global::RaltaRix.Connectors.Citrix.ConnectorBase
	{
        /// <summary>
        /// Returns an empty string both on success and when the process exits early. It returns the
        /// exception message if the service lookup or the process start throws.
        /// </summary>
        protected override string StartConnection(CitrixContextData contextData, IServiceProvider provider)
        {
            try
            {
                IProductInformationService productInformation = provider.GetService<IProductInformationService>(true);
                string startFilePath = productInformation.GetRuntimeApplicationPath();
                string args = GetRuntimeArguments(contextData);

                Process p  = new Process();
                var processStartInfo = new ProcessStartInfo(startFilePath, args);
                p.StartInfo = processStartInfo;

                // Required for Exited to fire, so that OnProcessExited logs the exit code whenever
                // the child process ends.
                p.EnableRaisingEvents = true;
                p.Exited += new EventHandler(OnProcessExited);
                p.Start();

                // Waits at most 500 ms; a true result means the process has already ended.
                if (p.WaitForExit(500))
                {
                    Diagnostic.TraceError(TraceCategory.CITRIX_CONNECTOR, mContextData.Name + ": " + startFilePath + " exited immediately after starting with exit code " + p.ExitCode);
                    OnConnectFailed(new object(), EventArgs.Empty);
                }
                else
                {
                    Diagnostic.TraceInfo(TraceCategory.CITRIX_CONNECTOR, mContextData.Name + ": Successfully started process " + startFilePath);
                    OnLogon(new object(), EventArgs.Empty);
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Appends the local-run switches to the base arguments. Example: offline mode with
        /// ProjectToLoad "A B" adds --runLocal --runOffline -p "A B", and the quotes keep a path
        /// containing spaces as a single argument.
        /// </summary>
        public override string GetRuntimeArguments(CitrixContextData contextData)
        {
            string result = base.GetRuntimeArguments(contextData);
            result += "--runLocal ";

            if (contextData.CitrixRunOffline)
            {
                result += "--runOffline ";
            }
            if (string.IsNullOrWhiteSpace(contextData.ProjectToLoad) == false)
            {
                result += "-p \"" + contextData.ProjectToLoad + "\" ";
            }
            return result;
        }
    }
}
