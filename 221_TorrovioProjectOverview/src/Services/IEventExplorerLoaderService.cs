/*
 * Adds events from a file's information and returns the event explorer model.
 */
using Torrovio.ProjectOverview.Models;
using Torrovio.Core.Shared;

namespace Torrovio.ProjectOverview.Services
{
    public interface IEventExplorerLoaderService
    {
        EventExplorerModel GetModel();

        void AddEvents(FileInformation fileInfo);
    }
}
