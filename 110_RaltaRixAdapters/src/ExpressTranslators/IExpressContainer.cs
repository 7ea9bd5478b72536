/*
 * Exposes a container's scoped identifier, whether reflection is available, and the ancestor type
 * names of a type given by name.
 */
using System.Collections.Generic;

namespace RaltaRix.Adapters.ExpressTranslators
{
    /// <summary>
    /// Interface to be implemented by an <see cref="ITargetContainer"/>.
    /// </summary>
    public interface IExpressContainer
    {
        IEnumerable<string> GetAncestorTypeNames(string typeName);
        bool ReflectionSupported { get; }
        string ScopedContainerId { get; }
    }
}
