using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// The target factories of an adapter: the <see cref="ITargetFactory"/> components of its designer's host (the Studio's
    /// ContentProvider puts one into the container of each designer it opens), as they stand when asked.
    /// </summary>
    public class TargetFactoryService : ITargetFactoryService
    {
        private readonly IContainer mContainer;

        public TargetFactoryService(IContainer container)
        {
            mContainer = container;
        }

        public ICollection<ITargetFactory> Factories => mContainer.Components.OfType<ITargetFactory>().ToList();
    }
}
