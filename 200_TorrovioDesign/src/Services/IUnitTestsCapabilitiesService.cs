/*
 * Declares two checks on a file: whether it supports unit tests and whether its automation is
 * testable.
 */
using Torrovio.Core.Shared;

namespace Torrovio.Design.Services;

public interface IUnitTestsCapabilitiesService
{
    bool SupportsUnitTests(FileInformation file);
    bool IsAutomationTestable(FileInformation file);
}
