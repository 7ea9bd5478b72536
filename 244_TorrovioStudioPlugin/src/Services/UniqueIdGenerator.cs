using RaltaRix.Design;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Shared;

namespace Torrovio.Studio.Plugin.Services
{
    /// <summary>
    /// Gives a component id made with the prefix ("prefix-XXXXXXXXXXXXXXX") that no file of the open workspace holds.
    /// </summary>
    [Service(typeof(IUniqueIdGenerator), ServiceType.Singleton, SupportedContainers.Studio)]
    public class UniqueIdGenerator : IUniqueIdGenerator
    {
        private readonly IDIProvider mDIProvider;

        public UniqueIdGenerator(IDIProvider diProvider)
        {
            mDIProvider = diProvider;
        }

        public string Generate(string prefix)
        {
            var workspaceIndexService = mDIProvider.GetInstance<IWorkspaceIndexService>();
            string id;
            do
            {
                id = ComponentIdentity.Generate(prefix).ToString();
            }
            while (workspaceIndexService.IsOpen() && workspaceIndexService.FileExistsById(id));

            return id;
        }
    }
}
