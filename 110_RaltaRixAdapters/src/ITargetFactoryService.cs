/*
 * Exposes the collection of available target factories.
 */
using System.Collections.Generic;

namespace RaltaRix.Adapters
{
    public interface ITargetFactoryService
    {
        ICollection<ITargetFactory> Factories { get; }
    }
}
