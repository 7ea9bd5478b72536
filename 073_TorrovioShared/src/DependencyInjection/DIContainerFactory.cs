using System;

namespace Torrovio.Shared.DependencyInjection
{
    /// <summary>
    /// Makes containers for the container that owns it.
    /// </summary>
    public class DIContainerFactory : IDIContainerFactory
    {
        private readonly IDIContainer mOwner;

        public DIContainerFactory(IDIContainer owner)
        {
            mOwner = owner;
        }

        /// <summary>
        /// A new container of its own; what it does not hold is asked of <paramref name="serviceProvider"/>, if given.
        /// </summary>
        public IDIContainer CreateContainer(IServiceProvider serviceProvider = null)
        {
            return new DIContainer(serviceProvider, false);
        }

        /// <summary>
        /// A new container that falls back on <paramref name="serviceProvider"/>, or on the owning container when none is given.
        /// </summary>
        public IDIScopedContainer CreateScopedContainer(IServiceProvider serviceProvider = null)
        {
            return new DIContainer(serviceProvider ?? mOwner, false);
        }
    }
}
