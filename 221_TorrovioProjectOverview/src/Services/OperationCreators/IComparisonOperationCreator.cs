namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of comparison operator blocks.
    /// </summary>
    public interface IComparisonOperationCreator : IOperationCreator
    {
    }
}
