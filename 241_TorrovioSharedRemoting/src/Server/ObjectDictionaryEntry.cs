/*
 * Holds one object served by the server dictionary, together with the set of proxy/client pairs
 * currently referencing it. The DI container creates the entry with only a logger, and Initialize
 * then gives it its ID and instance before any other use. The dictionary afterwards adds and
 * removes references and reads ReferenceCount and MarkForRemoval to decide when to drop the entry.
 * Every access to the reference list locks on the list itself, so references can be changed from
 * several threads.
 */
using Torrovio.Shared.Remoting.Common;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Shared.Remoting.Server
{
    /// <summary>
    /// Represents an single object entry in the <see cref="IServerObjectDictionary"/>.  This contains the
    /// object ID assigned to the object, the object instance, and references to it within the proxy.
    /// </summary>
    public class ObjectDictionaryEntry : IObjectDictionaryEntry, IDisposable, IObjectDictionaryEntryInitialize
    {
        private readonly ILogger mLogger;
        /// <summary>
        /// Each (proxyId, clientId) pair appears at most once, because AddReference ignores
        /// duplicates; ReferenceCount is therefore the number of distinct pairs.
        /// </summary>
        private readonly List<ReferenceRecord> mReferences = new List<ReferenceRecord>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectDictionaryEntry"/> class.
        /// </summary>
        /// <param name="logger">The remoting logger.</param>
        public ObjectDictionaryEntry(ILogger logger)
        {
            mLogger = logger;
        }

        /// <summary>
        /// Initializes the dictionary entry.
        /// </summary>
        /// <param name="objectId">The object ID.</param>
        /// <param name="objectInstance">The object instance.</param>
        /// <exception cref="ArgumentNullException">objectId or objectInstance is null or empty.</exception>
        public void Initialize(string objectId, object objectInstance)
        {
            // Second step of construction, so it must run before the entry is used. The ID is
            // checked first, which means a null instance throws only after ObjectId has already
            // been assigned.
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new ArgumentNullException("objectId");
            }
            ObjectId = objectId;
            ObjectInstance = objectInstance ?? throw new ArgumentNullException("objectInstance");
        }

        /// <summary>
        /// Gets the identifier.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public string ObjectId { get; private set; }

        /// <summary>
        /// Gets the object instance.
        /// </summary>
        /// <value>
        /// The object instance.
        /// </value>
        public object ObjectInstance { get; private set; }

        /// <summary>
        /// Determines whether this instance [can be removed].
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance [can be removed]; otherwise, <c>false</c>.
        /// </value>
        public bool MarkForRemoval { get; set; }
        
        /// <summary>
        /// Gets the number of times the ID has been references in total.
        /// </summary>
        /// <value>
        /// The reference count.
        /// </value>
        public int ReferenceCount
        {
            get
            {
                // Read under the same lock the writers use, so the count always reflects a
                // finished add or remove.
                lock (mReferences)
                {
                    return mReferences.Count;
                }
            }
        }

        /// <summary>
        /// Adds a reference to the dictionary entry for an object reference to a specific proxy/client ID.
        /// </summary>
        /// <param name="proxyId">The proxy ID.</param>
        /// <param name="clientId">The client ID.</param>
        /// <exception cref="ArgumentNullException">proxyId is null or empty.
        /// or
        /// clientId is null or empty.</exception>
        public void AddReference(string proxyId, string clientId)
        {
            // Blank IDs are rejected, so every stored record has both parts set and the pair
            // comparisons below never see a blank value.
            if (string.IsNullOrWhiteSpace(proxyId))
            {
                throw new ArgumentNullException("proxyId");
            }
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException("clientId");
            }
            lock (mReferences)
            {
                // Example: calling AddReference("p1", "c1") twice leaves ReferenceCount at 1 and
                // logs a warning the second time, while ("p1", "c2") adds a second record.
                if (mReferences.Any(r => r.ProxyId == proxyId && r.ClientId == clientId))
                {
                    // this is not a big deal, it just means the proxy has already been told about this remote object's ID
                    // this will happen when an object is passed by reference back and forth
                    mLogger.LogWarning<ObjectDictionaryEntry>(RemotingLoggerConstants.Remoting, "Reference already added to ObjectId: " + ObjectId + ".  ProxyId: " + proxyId + " ClientId: " + clientId);
                    return;
                }
                mReferences.Add(new ReferenceRecord(proxyId, clientId));
            }
        }

        /// <summary>
        /// Removes a reference for the object reference with the specified matching proxy/client ID.
        /// </summary>
        /// <param name="proxyId">The proxy ID.</param>
        /// <param name="clientId">The client ID.</param>
        /// <exception cref="ArgumentNullException">proxyId is null or empty.
        /// or
        /// clientId is null or empty.</exception>
        public void RemoveReference(string proxyId, string clientId)
        {
            if (string.IsNullOrWhiteSpace(proxyId))
            {
                throw new ArgumentNullException("proxyId");
            }
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException("clientId");
            }
            // Removing a pair that was never added does nothing; because duplicates are never
            // stored, this removes at most one record.
            lock (mReferences)
            {
                // remove all the references matching
                mReferences.RemoveAll(r => r.ProxyId == proxyId && r.ClientId == clientId);
            }
        }

        /// <summary>
        /// Removes references matching the specified client ID.
        /// </summary>
        /// <param name="clientId">The client ID.</param>
        /// <exception cref="ArgumentNullException">clientId is null or empty.</exception>
        public void RemoveClientReferences(string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException("clientId");
            }
            // Drops every proxy reference held by this client in one step; other clients'
            // references are kept.
            lock (mReferences)
            {
                // remove all the reference for a client
                mReferences.RemoveAll(r => r.ClientId == clientId);
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Dispose only empties the reference list; the served instance is left as it is, and
            // ObjectId and ObjectInstance stay readable.
            lock (mReferences)
            {
                mReferences.Clear();
            }
        }

        // Represents a reference between a client ID and proxy ID.
        private class ReferenceRecord
        {
            /// <summary>
            /// Immutable pair; the lambdas above compare its string values, not record identity.
            /// </summary>
            public string ClientId { get; }
            public string ProxyId { get; }
            /// <summary>
            /// Initializes a new instance of the <see cref="ReferenceRecord"/> class.
            /// </summary>
            /// <param name="proxyId">The proxy ID.</param>
            /// <param name="clientId">The client ID.</param>
            public ReferenceRecord(string proxyId, string clientId)
            {
                ClientId = clientId;
                ProxyId = proxyId;
            }
        }
    }
}
