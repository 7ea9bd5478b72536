/*
 * Keeps the objects a server exposes, indexed both by object ID and by the instance itself, and
 * decides when each one leaves. An object is added either as registered, kept until explicitly
 * removed, or as call-scoped, with MarkForRemoval set from the start. Acquire and Release then add
 * and drop proxy/client references on its entry, and an entry is deleted once it is marked and has
 * no references left, raising ObjectRemoved. Every public member goes through the reader-writer
 * lock, reading under a read lock and changing under a write lock. The two maps are always changed
 * together, so an ID and its instance never get out of step.
 */
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Torrovio.Shared.Remoting.Server
{
    /// <summary>
    /// Contains objects being served by a server instance.  This is a thread-safe object dictionary
    /// that manages its dictionary entries lifecycles and performs cleanup logic.
    /// </summary>
    /// <seealso cref="Torrovio.Shared.Remoting.Server.IServerObjectDictionary" />
    /// <seealso cref="System.IDisposable" />
    public class ServerObjectDictionary : IServerObjectDictionary, IDisposable
    {
        /// <summary>
        /// Entries come from the factory through DI, so each Add gets a new entry object.
        /// </summary>
        private readonly IObjectDictionaryEntryFactory mEntryFactory;
        private readonly ILogger mLogger;
        // create the cross thread communication object
        private readonly ReaderWriterLockSlim mLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        // dictionaries that map the object id and the object instance to their entries
        private readonly Dictionary<string, IObjectDictionaryEntry> mEntryFromId = new Dictionary<string, IObjectDictionaryEntry>();
        /// <summary>
        /// Keyed by the instance with the default equality comparer, so for a type that overrides
        /// Equals and GetHashCode, distinct but equal instances count as the same object in Add,
        /// Contains and TryGetId.
        /// </summary>
        private readonly Dictionary<object, IObjectDictionaryEntry> mEntryFromObject = new Dictionary<object, IObjectDictionaryEntry>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ServerObjectDictionary"/> class.
        /// </summary>
        /// <param name="entryFactory">The entry factory.</param>
        /// <param name="logger">The remoting logger.</param>
        public ServerObjectDictionary(IObjectDictionaryEntryFactory entryFactory, ILogger logger)
        {
            mEntryFactory = entryFactory;
            mLogger = logger;
        }

        /// <summary>
        /// Occurs when an object is removed from the dictionary, informing that the object has been removed and disposed.
        /// </summary>
        public event EventHandler<ServerObjectEventArgs> ObjectRemoved;

        /// <summary>
        /// Gets the number of entries in the object dictionary.
        /// </summary>
        /// <value>
        /// The number of entries in the object dictionary.
        /// </value>
        public int Count
        {
            get
            {
                // TryEnterReadLock with an infinite timeout waits until the lock is granted, so
                // the finally block exits a lock this thread holds.
                mLock.TryEnterReadLock(global::System.Threading.Timeout.Infinite);
                try
                {
                    return mEntryFromId.Count;
                }
                finally
                {
                    mLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Gets the number of entries in the object dictionary that have reference counts of >= 1.
        /// </summary>
        /// <value>
        /// The number of entries in the object dictionary that have reference counts of >= 1.
        /// </value>
        public int AcquiredCount
        {
            get
            {
                mLock.TryEnterReadLock(global::System.Threading.Timeout.Infinite);
                try
                {
                    // Each entry's ReferenceCount takes that entry's own lock, nested inside this
                    // read lock; registered objects with no references are not counted.
                    return mEntryFromId.Values.Count(r => r.ReferenceCount > 0);
                }
                finally
                {
                    mLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// Acquires a reference for the object with the specified object's ID for the given proxy/client tethered connection.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="proxyId">The proxy identifier.</param>
        /// <param name="clientId">The client identifier.</param>
        /// <returns>
        /// true if reference is found, otherwise; false if the object is not in the dictionary.
        /// </returns>
        /// <exception cref="ArgumentNullException">objectId is null or empty.
        /// or
        /// proxyId is null or empty.
        /// or
        /// clientId is null or empty.</exception>
        public bool Acquire(string objectId, string proxyId, string clientId)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new ArgumentNullException("objectId");
            }
            if (string.IsNullOrWhiteSpace(proxyId))
            {
                throw new ArgumentNullException("proxyId");
            }
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException("clientId");
            }
            // A write lock is used because the entry's reference list changes, and because a
            // Release running at the same time may delete the entry.
            mLock.TryEnterWriteLock(global::System.Threading.Timeout.Infinite);
            try
            {
                IObjectDictionaryEntry entry;
                if (mEntryFromId.TryGetValue(objectId, out entry))
                {
                    // The entry ignores a proxy/client pair it already has, so repeated Acquire
                    // calls still leave one reference and still return true.
                    entry.AddReference(proxyId, clientId);
                    mLogger.LogDebug<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, "Added reference to object Id: '" + objectId + "'.");
                    return true;
                }
            }
            finally
            {
                mLock.ExitWriteLock();
            }
            // Reached only for an unknown ID; the warning is logged after the lock has been
            // released.
            mLogger.LogWarning<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, "Unable to acquire reference.  Object with Id: '" + objectId + "' is not in dictionary.");
            return false;
        }

        /// <summary>
        /// Releases the reference for the object with the specified object's ID for the given proxy/client tethered connection.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="proxyId">The proxy identifier.</param>
        /// <param name="clientId">The client identifier.</param>
        /// <exception cref="ArgumentNullException">objectId is null or empty.
        /// or
        /// proxyId is null or empty.
        /// or
        /// clientId is null or empty.</exception>
        public void Release(string objectId, string proxyId, string clientId)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new ArgumentNullException("objectId");
            }
            if (string.IsNullOrWhiteSpace(proxyId))
            {
                throw new ArgumentNullException("proxyId");
            }
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException("clientId");
            }
            mLock.TryEnterWriteLock(global::System.Threading.Timeout.Infinite);
            try
            {
                IObjectDictionaryEntry entry;
                if (mEntryFromId.TryGetValue(objectId, out entry))
                {
                    entry.RemoveReference(proxyId, clientId);
                    mLogger.LogDebug<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, "Removed reference to object Id: '" + objectId + "'.");
                    // A registered object is never deleted here, even with no references left,
                    // because its MarkForRemoval stays false until Remove sets it.
                    if (entry.ReferenceCount == 0 && entry.MarkForRemoval)
                    {
                        // RemoveObject takes the write lock again on the same thread, which works
                        // because the lock was created with LockRecursionPolicy.SupportsRecursion.
                        RemoveObject(objectId);
                    }
                    return;
                }
            }
            finally
            {
                mLock.ExitWriteLock();
            }
            // Releasing an unknown ID is not treated as an error; it is only logged.
            mLogger.LogWarning<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, "Unable to remove reference.  Object with Id: '" + objectId + "' is not in dictionary.");
        }

        /// <summary>
        /// Adds a dictionary entry for an object instance with the specified ID.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="objectInstance">The object instance.</param>
        /// <param name="registered">
        /// if set to true the object is assumed to exist continually until it is unregistered;
        /// false if it will be accessed specifically for a lifetime and destroyed after it the
        /// last reference to it is removed.
        /// </param>
        /// <exception cref="ObjectRegistrationException">Object with ID already registered.
        /// or
        /// Object instance already registered via a different ID.</exception>
        /// <exception cref="ArgumentNullException">objectId is null or empty.
        /// or
        /// objectInstance is null.</exception>
        public void Add(string objectId, object objectInstance, bool registered)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new ArgumentNullException("objectId");
            }
            if (objectInstance == null)
            {
                throw new ArgumentNullException("objectInstance");
            }
            mLock.TryEnterWriteLock(global::System.Threading.Timeout.Infinite);
            try
            {
                // Both duplicate checks run under the write lock before anything is stored, so a
                // failed Add leaves both maps unchanged.
                if (mEntryFromId.ContainsKey(objectId))
                {
                    throw new ObjectRegistrationException("Object with Id: '" + objectId + "' already registered.");
                }
                IObjectDictionaryEntry existingEntry;
                if (mEntryFromObject.TryGetValue(objectInstance, out existingEntry))
                {
                    throw new ObjectRegistrationException("Same object is already registered with Id: '" + existingEntry.ObjectId + "'.");
                }

                // create the dictionary entry
                IObjectDictionaryEntry entry = mEntryFactory.CreateEntry(objectId, objectInstance);
                // Unregistered objects start marked, so the first Release that brings them to zero
                // references deletes them; registered objects wait for Remove.
                entry.MarkForRemoval = !registered;

                // store the dictionary entry
                mEntryFromId.Add(objectId, entry);
                // Both maps are written together, and the checks above ensure neither key is
                // present, so these Add calls cannot hit a duplicate key.
                mEntryFromObject.Add(objectInstance, entry);
                mLogger.LogDebug<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, "Object added. Id: '" + objectId + "'.");
            }
            finally
            {
                mLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Marks an existing dictionary entry for removal.  If no references are acquired, the object is immediately removed.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <returns>
        /// true if the object to be removed was removed, otherwise; false if the object was not able to be removed.
        /// If an object is not removed it is because there are references not released to it.  When they are released
        /// the object will be removed at that time.
        /// </returns>
        /// <exception cref="ArgumentNullException">objectId is null or empty.</exception>
        public bool Remove(string objectId)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new ArgumentNullException("objectId");
            }
            mLock.TryEnterWriteLock(global::System.Threading.Timeout.Infinite);
            try
            {
                IObjectDictionaryEntry entry;
                if (mEntryFromId.TryGetValue(objectId, out entry))
                {
                    mLogger.LogDebug<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, "Removed reference to object Id: '" + objectId + "'.");
                    // Example: an entry with two references is only marked and false is returned;
                    // once two matching Release calls bring its count to 0, Release deletes it.
                    if (entry.ReferenceCount == 0)
                    {
                        RemoveObject(objectId);
                        return true;
                    }
                    entry.MarkForRemoval = true;
                    mLogger.LogDebug<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, string.Format("Marked object for removal.  Object Id: '{0}' RefCount: {1}.", objectId, entry.ReferenceCount));
                    return false;
                }
            }
            finally
            {
                mLock.ExitWriteLock();
            }
            // An unknown ID is treated as already removed, so after the warning the method reports
            // true.
            mLogger.LogWarning<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, "Unable to remove object that is not in dictionary. Object Id: '" + objectId + "'.");
            return true;
        }

        /// <summary>
        /// Removes the client's references to objects and removes any objects marked for removal for the client's references.
        /// This is called when a client timeout occurs so the client no longer has any unreleased references to remote objects.
        /// </summary>
        /// <param name="clientId">The client ID.</param>
        /// <exception cref="ArgumentNullException">clientId is null or empty.</exception>
        public void RemoveClientReferences(string clientId)
        {
            if (string.IsNullOrWhiteSpace(clientId))
            {
                throw new ArgumentNullException("clientId");
            }
            mLock.TryEnterWriteLock(global::System.Threading.Timeout.Infinite);
            try
            {
                // remove references to client objects
                foreach (IObjectDictionaryEntry entry in mEntryFromId.Values.ToArray())
                {
                    entry.RemoveClientReferences(clientId);
                    // Registered entries stay even after their client references are gone; only
                    // marked entries with no references left are removed, through Remove, which
                    // re-enters the write lock.
                    if (entry.ReferenceCount == 0 && entry.MarkForRemoval)
                    {
                        Remove(entry.ObjectId);
                    }
                }
            }
            finally
            {
                mLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Forces all the entries to be removed to completely clear the dictionary even though references to objects may exist.
        /// </summary>
        /// <remarks>
        /// This assumes the server was shut down and the host application releases frees its objects through a shutdown method
        /// so this does not remove any objects, it simply clears out the dictionary. This is used when the overall server
        /// instance is being disposed.
        /// </remarks>
        public void ForceClear()
        {
            mLock.TryEnterWriteLock(global::System.Threading.Timeout.Infinite);
            try
            {
                // Entries are dropped without raising ObjectRemoved and without disposing them;
                // the served objects themselves are not touched.
                mEntryFromId.Clear();
                mEntryFromObject.Clear();
                mLogger.LogDebug<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, "Dictionary cleared.");
            }
            finally
            {
                mLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Gets the object with the specified identifier.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <returns>
        /// The object instance.
        /// </returns>
        public object Get(string objectId)
        {
            // This overload throws ObjectNotFoundException for an unknown ID instead of returning
            // null.
            return Get(objectId, true);
        }

        /// <summary>
        /// Gets the object with the specified identifier.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        /// <param name="throwError">
        /// if set and the object cannot be found will throw <see cref="ObjectNotFoundException"/>,
        /// otherwise; if not set  will return null.</param>
        /// <returns>
        /// The object instance.
        /// </returns>
        /// <exception cref="ArgumentNullException">objectId is null or empty.</exception>
        /// <exception cref="ObjectNotFoundException">objectId is not found and throwError flag is set.</exception>
        public object Get(string objectId, bool throwError)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new ArgumentNullException("objectId");
            }
            mLock.TryEnterReadLock(global::System.Threading.Timeout.Infinite);
            try
            {
                IObjectDictionaryEntry entry;
                if (mEntryFromId.TryGetValue(objectId, out entry))
                {
                    return entry.ObjectInstance;
                }

                // The exception leaves through the finally block, so the read lock is released in
                // either case.
                if (throwError)
                {
                    throw new ObjectNotFoundException("Object not found", objectId);
                }
            }
            finally
            {
                mLock.ExitReadLock();
            }
            // Reached only when throwError is false and no entry matches the ID.
            return null;
        }

        /// <summary>
        /// Attempts to get the ID string for the specified object.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <param name="objectId">The object identifier returned; with no value returned when method returns false.</param>
        /// <returns>
        /// true if the object reference is found, otherwise; false when the object isnt registered.
        /// </returns>
        /// <exception cref="ArgumentNullException">obj is null.</exception>
        public bool TryGetId(object obj, out string objectId)
        {
            if (obj  == null)
            {
                throw new ArgumentNullException("obj");
            }
            mLock.TryEnterReadLock(global::System.Threading.Timeout.Infinite);
            try
            {
                IObjectDictionaryEntry entry;
                // Looks up the instance map, the reverse of Get, using the same instance equality
                // that Add used when it stored the entry.
                if (mEntryFromObject.TryGetValue(obj, out entry))
                {
                    objectId = entry.ObjectId;
                    return true;
                }
            }
            finally
            {
                mLock.ExitReadLock();
            }
            objectId = null;
            return false;
        }

        /// <summary>
        /// Determines whether the specified object is contained in the dictionary.
        /// </summary>
        /// <param name="obj">The object.</param>
        /// <returns>true if the object is in the dictionary; otherwise, false.</returns>
        /// <exception cref="ArgumentNullException">obj is null.</exception>
        public bool Contains(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            mLock.TryEnterReadLock(global::System.Threading.Timeout.Infinite);
            try
            {
                // ReturnInfoFactory calls this before adding a forced-complex result, so an object
                // already served is not added a second time.
                return mEntryFromObject.ContainsKey(obj);
            }
            finally
            {
                mLock.ExitReadLock();
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Disposing only empties both maps, exactly like ForceClear.
            ForceClear();
        }

        /// <summary>
        /// Removes the object with the specified identifier and raises the <see cref="ObjectRemoved"/> event.
        /// </summary>
        /// <param name="objectId">The object identifier.</param>
        private void RemoveObject(string objectId)
        {
            // Every caller already holds the write lock, and taking it again relies on the lock's
            // recursion support.
            mLock.TryEnterWriteLock(global::System.Threading.Timeout.Infinite);
            try
            {
                IObjectDictionaryEntry entry;
                // The lookup is repeated here, so removing an ID that is already gone does nothing
                // and raises no event.
                if (mEntryFromId.TryGetValue(objectId, out entry))
                {
                    mEntryFromId.Remove(objectId);
                    // The instance key is read from the entry itself, so both maps lose the same
                    // object.
                    mEntryFromObject.Remove(entry.ObjectInstance);
                    mLogger.LogDebug<ServerObjectDictionary>(RemotingLoggerConstants.Remoting, "Removed object with Id: '" + objectId + "'.");
                    // The event is raised while the write lock is still held, so handlers run
                    // before other threads can see the change, and calls from other threads wait
                    // until the handlers return.
                    ObjectRemoved?.Invoke(this, new ServerObjectEventArgs(objectId));
                }
            }
            finally
            {
                mLock.ExitWriteLock();
            }
        }
    }
}
