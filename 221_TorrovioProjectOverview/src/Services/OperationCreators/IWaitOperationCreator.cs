namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of wait-all and wait-any blocks.
    /// </summary>
    public interface IWaitOperationCreator : IOperationCreator
    {
    }
}
