/*
 * Declares creating a named unit test for an automation, optionally from an AutomationResult,
 * returning whether it succeeded.
 */
using RaltaRix.Design;
using Torrovio.RaltaRix.Models;

namespace Torrovio.Design.Services;

public interface IUnitTestsCreatorService
{
    bool CreateUnitTest(ComponentIdentity automationId, string testCaseName);
    bool CreateUnitTest(ComponentIdentity automationId, string testCaseName, AutomationResult automationResult);
}
