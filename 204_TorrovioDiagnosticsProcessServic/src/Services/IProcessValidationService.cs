/*
 * Extends the shared validation contract with two checks; each returns success and hands back the
 * accepted value through an out parameter.
 */
using Torrovio.Diagnostics.Common.Services;

namespace Torrovio.Diagnostics.ProcessService.Services
{
    public interface IProcessValidationService : IValidationService
    {
        public bool ValidateDumpMode(string key, string value, out DumpMode validDumpMode);

        public bool ValidateArg(string key, string value, out string validArg);
    }
}
