namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of event blocks.
    /// </summary>
    public interface IEventOperationCreator : IOperationCreator
    {
    }
}
