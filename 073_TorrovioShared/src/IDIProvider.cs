/*
 * Contract for resolving services by generic or Type argument, with Try variants. It can also list
 * its registrations as ServiceInformation entries.
 */
using System;
using System.Collections.Generic;

namespace Torrovio.Shared
{
    public interface IDIProvider : IServiceProvider
    {
        T GetInstance<T>();
        T TryGetInstance<T>();

        object GetInstance(Type type);
        object TryGetInstance(Type type);

        IEnumerable<ServiceInformation> GetRegisteredServices();
    }
}
