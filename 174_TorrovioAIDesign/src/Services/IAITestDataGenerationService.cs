namespace Torrovio.AI.Design.Services
{
    using System.Reflection;

    using global::RaltaRix.Design;

    /// <summary>
    /// Generates test data sets for an automator method through the AI engine.
    /// </summary>
    public interface IAITestDataGenerationService
    {
        string GenerateTestData(ComponentIdentity automatorId, MethodInfo methodInfo, int numberOfSets, out string error);
    }
}
