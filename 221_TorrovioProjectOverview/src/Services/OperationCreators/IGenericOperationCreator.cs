namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of any block no other creator handles.
    /// </summary>
    public interface IGenericOperationCreator : IOperationCreator
    {
    }
}
