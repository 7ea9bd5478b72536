/*
 * Reports the Runtime container type unconditionally for hosts registered as Runtime or
 * ScriptRunner; callers such as ProductService compare this value with Studio.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Implementation of <see cref="IContainerTypeService"/> for the Runtime.
    /// </summary>
    [Service(typeof(IContainerTypeService), ServiceType.Singleton, SupportedContainers.Runtime | SupportedContainers.ScriptRunner)]
    public class RuntimeContainerTypeService : IContainerTypeService
    {
        #region IContainerTypeService
        /// <inheritdoc/>
        public ContainerType GetContainerType()
        {
            return ContainerType.Runtime;
        }
        #endregion
    }
}
