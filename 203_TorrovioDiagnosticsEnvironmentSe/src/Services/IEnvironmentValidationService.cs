/*
 * Extends the shared validation contract with checks for output type, output format and general
 * arguments. Each check returns success and hands back the parsed value through its out parameter.
 */
using Torrovio.Diagnostics.Common.Services;

namespace Torrovio.Diagnostics.EnvironmentService.Services;

public interface IEnvironmentValidationService : IValidationService
{
    bool ValidateOutputType(string key, string value, out Interfaces.OutputType validOutputType);
     bool ValidateOutputFormat(string key, string value, out Interfaces.OutputFormat validOutputFormat);
    bool ValidateArg(string key, string value, out string validArg);
}
