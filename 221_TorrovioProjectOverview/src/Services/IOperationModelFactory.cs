/*
 * Turns one analysed connection block into an OperationModel for the overview.
 */
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services
{
    public interface IOperationModelFactory
    {
        OperationModel CreateOperationModel(ConnectionBlockModel block);
    }
}
