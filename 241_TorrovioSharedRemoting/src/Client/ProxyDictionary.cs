/*
 * Stores the client's proxy objects keyed by proxy id. Every read and write is done under a lock
 * on the inner dictionary, so event delivery and dispatcher calls can share it across threads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Client
{
    /// <summary>
    /// Full proxy dictionary.  Protected against concurrenct access.
    /// </summary>
    public class ProxyDictionary : IProxyDictionary
    {
        private readonly Dictionary<string, IProxyObject> mDictionary = new Dictionary<string, IProxyObject>();

        public int Count
        {
            get
            {
                lock (mDictionary)
                {
                    return mDictionary.Count;
                }
            }
        }

        public IEnumerable<IProxyObject> Proxies
        {
            get
            {
                lock (mDictionary)
                {
                    // Returns a copied array, so callers can enumerate without holding the lock
                    // and do not see later changes.
                    return mDictionary.Values.ToArray();
                }
            }
        }

        public void Add(IProxyObject proxyObject)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            lock (mDictionary)
            {
                // Dictionary.Add throws ArgumentException when a proxy with the same Id is already
                // stored.
                mDictionary.Add(proxyObject.Id, proxyObject);
            }
        }

        public void Remove(IProxyObject proxyObject)
        {
            if (proxyObject == null)
            {
                throw new ArgumentNullException(nameof(proxyObject));
            }

            lock (mDictionary)
            {
                // Removing an id that is not present does nothing.
                mDictionary.Remove(proxyObject.Id);
            }
        }

        public void RemoveAll()
        {
            lock (mDictionary)
            {
                mDictionary.Clear();
            }
        }

        public IProxyObject Get(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                throw new ArgumentNullException(nameof(id));
            }

            lock (mDictionary)
            {
                // Unknown ids give null rather than throwing. EventReceiver relies on this to drop
                // events for released proxies.
                return mDictionary.TryGetValue(id, out var result) ? result : default(IProxyObject);
            }
        }
    }
}
