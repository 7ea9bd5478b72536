namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of wait-for-event blocks.
    /// </summary>
    public interface IWaitForEventOperationCreator : IOperationCreator
    {
    }
}
