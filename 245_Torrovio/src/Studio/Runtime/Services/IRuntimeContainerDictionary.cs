/*
 * Keeps DI containers keyed by context ID, and supports adding, lookup by ID and clearing all.
 */
using Torrovio.Shared;

namespace Torrovio.Studio.Runtime.Services
{
    public interface IRuntimeContainerDictionary
    {
        void Add(IDIContainer container, string contextId);

        IDIContainer Get(string contextId);

        void Clear();
    }
}
