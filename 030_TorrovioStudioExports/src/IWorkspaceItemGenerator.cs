namespace Torrovio.Studio.Exports
{
    /// <summary>
    /// Generates new workspace items.
    /// </summary>
    public interface IWorkspaceItemGenerator
    {
        /// <summary>Asks for an automation script to generate (the AI script dialog) and returns it.</summary>
        string CreateAIScript();
    }
}
