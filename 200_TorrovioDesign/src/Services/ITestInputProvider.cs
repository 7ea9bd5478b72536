/*
 * Declares inputs for testing an automation: start inputs with separate user inputs, event inputs,
 * and inputs built from an automation result.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface ITestInputProvider
{
    object[] GetStartTestInputs(ComponentIdentity automationId, out object[] userInputs);
    object[] GetTestEventInputs(ComponentIdentity automationId);
    object[] GetTestResultsInputs(ComponentIdentity automationId, object automationResult);
}
