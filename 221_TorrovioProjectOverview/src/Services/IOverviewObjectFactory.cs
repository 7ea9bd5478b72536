/*
 * Creates the diagram shape for an operation and the connection between two shapes; the link model
 * argument is optional and defaults to null.
 */
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services
{
    public interface IOverviewObjectFactory
    {
        OverviewBlock CreateNode(OperationModel operationModel);

        OverviewLink CreateLink(OverviewBlock source, OverviewBlock target, LinkOverviewModel linkOverviewModel = null);
    }
}
