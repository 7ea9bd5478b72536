namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Creates the operation models of switch blocks.
    /// </summary>
    public interface ISwitchOperationCreator : IOperationCreator
    {
    }
}
