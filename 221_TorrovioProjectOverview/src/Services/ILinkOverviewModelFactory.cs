/*
 * Builds a link's overview model from its analysis link and the operations at both ends.
 */
using Torrovio.ProjectAnalysis.Models;
using Torrovio.ProjectOverview.Models;

namespace Torrovio.ProjectOverview.Services
{
    public interface ILinkOverviewModelFactory
    {
        LinkOverviewModel CreateLinkOverviewModel(LinkModel link, OperationModel fromOperation, OperationModel toOperation);
    }
}
