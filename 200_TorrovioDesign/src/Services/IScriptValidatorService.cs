/*
 * Declares validating code, returning success plus the error texts through an out sequence.
 */
using System.Collections.Generic;

namespace Torrovio.Design.Services;

public interface IScriptValidatorService
{
    bool Validate(string code, out IEnumerable<string> errors);
}
