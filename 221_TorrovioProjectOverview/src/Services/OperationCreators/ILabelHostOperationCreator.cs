namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of label blocks.
    /// </summary>
    public interface ILabelHostOperationCreator : IOperationCreator
    {
    }
}
