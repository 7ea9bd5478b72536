namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of entry point blocks.
    /// </summary>
    public interface IEntryPointOperationCreator : IOperationCreator
    {
    }
}
