namespace Torrovio.AI.Design.Services
{
    using Torrovio.AI.Services;

    /// <summary>
    /// Generates the code of a method from its description through the AI engine.
    /// </summary>
    public interface IAIMethodGenerationService
    {
        string Generate(IAIEngine aiEngine, string methodDescription, out string methodName, out string error);
    }
}
