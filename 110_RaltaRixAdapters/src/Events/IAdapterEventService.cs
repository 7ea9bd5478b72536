/*
 * Disposable service that reports whether a given runtime Type is one of the types it is
 * configured for.
 */
using System;

namespace RaltaRix.Adapters.Events
{
    public interface IAdapterEventService : IDisposable
    {
        bool IsConfiguredType(System.Type type);
    }
}
