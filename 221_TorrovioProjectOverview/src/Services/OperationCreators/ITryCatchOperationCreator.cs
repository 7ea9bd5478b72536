namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of try and catch blocks.
    /// </summary>
    public interface ITryCatchOperationCreator : IOperationCreator
    {
    }
}
