/*
 * Reads install folder paths for the PNF, Studio and Runtime installs from machine-level
 * environment variables. Each method tries a preferred variable and falls back to a second when
 * the first is unset or empty. The fallback's value is returned as read, so null comes back when
 * neither variable is set.
 */
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.EnvironmentService.Interfaces;
using System;
using System.Diagnostics.CodeAnalysis;
using ServiceAttribute = Torrovio.RaltaRix.ServiceAttribute;

namespace Torrovio.Diagnostics.EnvironmentService.Services
{
    [Service(typeof(IEnvVarService))]
[ExcludeFromCodeCoverage]
    public class EnvVarService : IEnvVarService
    {
        private const string RUNTIME_ENV_VAR3 = "TORROVIO_PRODUCT_RUNTIME3";
        private const string RUNTIME_ENV_VAR2 = "TORROVIO_PRODUCT_RUNTIME2";

        private const string STUDIO_ENV_VAR3 = "TORROVIO_STUDIO3_PATH";
        private const string STUDIO_ENV_VAR2 = "TORROVIO_STUDIO2_PATH";

        /// <summary>
        /// For PNF the ...2 name is read first and PNF_ENV_VAR is the fallback, unlike the other
        /// pairs, where the ...3 name comes first.
        /// </summary>
        private const string PNF_ENV_VAR = "TORROVIO_PRODUCT_NATIVEFOUNDATION";
        private const string PNF_ENV_VAR2 = "TORROVIO_PNF_PATH";


        public EnvVarService()
        {
        }

        public string GetPnfInstallFolder()
        {
            // The Machine target reads the system-wide value, so variables set only for the user
            // or the process are not seen.
            string pnfFolder = Environment.GetEnvironmentVariable(PNF_ENV_VAR2, EnvironmentVariableTarget.Machine);
            // sometimes empty, check both versions
            return string.IsNullOrEmpty(pnfFolder)
                ? Environment.GetEnvironmentVariable(PNF_ENV_VAR, EnvironmentVariableTarget.Machine)
                : pnfFolder;
        }

        public string GetStudioInstallFolder()
        {
            string studioFolder = Environment.GetEnvironmentVariable(STUDIO_ENV_VAR3, EnvironmentVariableTarget.Machine);
            // sometimes empty, check verion 2
            return string.IsNullOrEmpty(studioFolder)
                ? Environment.GetEnvironmentVariable(STUDIO_ENV_VAR2, EnvironmentVariableTarget.Machine)
                : studioFolder;
        }

        public string GetRuntimeInstallFolder()
        {
            string runtimeFolder = Environment.GetEnvironmentVariable(RUNTIME_ENV_VAR3, EnvironmentVariableTarget.Machine);
            // sometimes empty, check version 2
            return string.IsNullOrEmpty(runtimeFolder)
                ? Environment.GetEnvironmentVariable(RUNTIME_ENV_VAR2, EnvironmentVariableTarget.Machine)
                : runtimeFolder;
        }
    }
}
