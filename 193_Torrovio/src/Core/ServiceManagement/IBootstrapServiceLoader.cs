using Torrovio.Shared;

namespace Torrovio.Core.ServiceManagement
{
    public interface IBootstrapServiceLoader
    {
        /// <summary>
        ///     Registers the services the container loader is built from and returns the container loader.
        /// </summary>
        IContainerLoader LoadBootstrapServices(IDIContainer container);
    }
}
