/*
 * Answers whether a component, by identity, uses an extension or a UI connector.
 */
using RaltaRix.Design;

namespace Torrovio.RaltaRix.Design;

public interface IAdapterControlInfoService
{
    bool UsesExtension(ComponentIdentity componentId);

    bool UsesUIConnector(ComponentIdentity componentId);

}
