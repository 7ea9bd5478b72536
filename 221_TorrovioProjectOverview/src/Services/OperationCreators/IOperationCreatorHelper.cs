using RaltaRix.Automation;
using RaltaRix.Design;
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Interface for operation creation helpers.
    /// </summary>
    public interface IOperationCreatorHelper
    {
        /// <summary>
        /// Gets the <see cref="OperationType" /> from the provided block.
        /// </summary>
        /// <param name="block">The block.</param>
        OperationType GetOperationType(ConnectionBlockModel block);

        /// <summary>
        /// Populates the provided <see cref="OperationModel"/> with common data.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <param name="operationModel">The operation model.</param>
        OperationModel CompleteOperationModel(ConnectionBlockModel block, OperationModel operationModel);

        /// <summary>
        /// Gets the instance name for the specified block.
        /// </summary>
        string GetInstanceName(ConnectionBlockModel block);
    }
}
