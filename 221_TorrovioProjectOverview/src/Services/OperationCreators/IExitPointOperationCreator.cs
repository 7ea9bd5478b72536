namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of exit point blocks.
    /// </summary>
    public interface IExitPointOperationCreator : IOperationCreator
    {
    }
}
