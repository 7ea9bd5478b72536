namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of type proxy blocks.
    /// </summary>
    public interface IProxyOperationCreator : IOperationCreator
    {
    }
}
