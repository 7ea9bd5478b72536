using Torrovio.Testing.Models;

namespace Torrovio.Testing.Services
{
    /// <summary>
    /// Translates a project test run to a legacy test suite run.
    /// </summary>
    public interface ILegacyTestResultTranslator
    {
        LegacyTestSuiteRun Translate(ProjectTestRun projectTestRun);
    }
}
