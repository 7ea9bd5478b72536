using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services.OperationCreators
{
    /// <summary>
    /// Interface for creating the an operation model in a specific format.
    /// </summary>
    public interface IOperationCreator
    {
        /// <summary>
        /// Determines whether this creator can handle the provided block.
        /// </summary>
        bool CanHandleBlock(ConnectionBlockModel block);

        /// <summary>
        /// Creates an <see cref="OperationModel"/> from the provided block.
        /// </summary>
        /// <param name="block">The block.</param>
        /// <returns>The operation model.</returns>
        OperationModel CreateOperationModel(ConnectionBlockModel block);
    }
}
