/*
 * Declares factory methods for the global container change service, optionally for a given
 * identity, with activate defaulting to false.
 */
using RaltaRix.Design;

namespace Torrovio.Design.Services;

public interface IGlobalContainerChangeServiceFactory
{
    IGlobalContainerChangeService CreateGlobalContainerChangeService(bool activate = false);
    IGlobalContainerChangeService CreateGlobalContainerChangeService(ComponentIdentity id, bool activate = false);
}
