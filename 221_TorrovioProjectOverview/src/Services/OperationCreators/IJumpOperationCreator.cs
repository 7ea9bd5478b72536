namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of jump blocks.
    /// </summary>
    public interface IJumpOperationCreator : IOperationCreator
    {
    }
}
