namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of property and method blocks.
    /// </summary>
    public interface IPropertyMethodOperationCreator : IOperationCreator
    {
    }
}
