namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of loop and parallel process blocks.
    /// </summary>
    public interface ILoopOperationCreator : IOperationCreator
    {
    }
}
