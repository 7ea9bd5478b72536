/*
 * Tells whether the automation with the given identity contains tests.
 */
using RaltaRix.Design;

namespace Torrovio.RaltaRix.Design;

public interface IUnitTestsValidationService
{
    bool ContainsTests(ComponentIdentity automationId);
}
