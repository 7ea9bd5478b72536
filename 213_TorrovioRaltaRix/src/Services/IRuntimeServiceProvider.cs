/*
 * Combines IDIProvider and IServiceProvider and adds lookup of all instances of a type and of
 * instances keyed by child provider.
 */
using Torrovio.Shared;
using System;
using System.Collections.Generic;

namespace Torrovio.RaltaRix.Services
{
    public interface IRuntimeServiceProvider : IDIProvider, IServiceProvider
    {
        IEnumerable<T> GetInstances<T>();

        IDictionary< IDIProvider, T> GetChildInstances<T>();
    }
}
