using Torrovio.Diagnostics.ProcessService.Legacy;
using Torrovio.Diagnostics.ProcessService.Models;
using System.Collections.Generic;

namespace Torrovio.Diagnostics.ProcessService.Services
{
    public interface IDumpModeOptionsLoaderService
    {
        /// <summary>
        /// Loads dump options based on the command line arguments passed in
        /// This can override the configuration settings if the executable is sent arguments
        /// </summary>
        /// <param name="dumpOptions"></param>
        void Load(DumpOptions dumpOptions);
        /// <summary>
        /// Returns the loaded dump options
        /// </summary>
        /// <returns>A <see cref="DumpOptions"/> object that represents the options as loaded</returns>
        DumpOptions GetDumpOptions();
        /// <summary>
        /// Determines the difference between the new and legacy arguments
        /// </summary>
        /// <param name="sourceArgs">Source arguments from the ProcessService executable</param>
        /// <param name="legacyArgs">Legacy arguments that map to <see cref="ProcessDumpArgs"/></param>
        /// <param name="utilityArgs">New arguments that map to <see cref="DumpOptions"/></param>
        void FilterLegacyArgs(string[] sourceArgs, out string[] legacyArgs, out string[] utilityArgs);

        /// <summary>
        /// Returns a list of arguments that we ignore with this version of the tool.
        /// </summary>
        /// <param name="deprecatedLegacyDumpOptions"></param>
        /// <returns></returns>
        List<string> GetDeprecatedLegacyOptions(DeprecatedLegacyDumpOptions deprecatedLegacyDumpOptions);
    }
}
