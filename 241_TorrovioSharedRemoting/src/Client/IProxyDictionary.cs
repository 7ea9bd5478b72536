/*
 * Client-side collection of proxy objects; it adds and removes them by instance but looks them up
 * by string id, and it can clear them all.
 */
using System.Collections.Generic;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Client
{
    public interface IProxyDictionary
    {
        int                       Count      { get; }
        IEnumerable<IProxyObject> Proxies    { get; }

        void          Add(IProxyObject  proxyObject);
        void          Remove(IProxyObject proxyObject);
        void          RemoveAll();
        IProxyObject  Get(string id);
    }
}
