/*
 * Wraps one server's channel, object dictionary and DI container and ties their lifetimes
 * together. The container builds the instance, and Initialize must then set ServerName before
 * Open, because Open hands that name to the channel; the server factory performs both steps. Host
 * code registers root objects by ID, clients reach them through the channel, and Dispose tears all
 * of it down in a fixed order.
 */
using System;
using Torrovio.Shared.Remoting.Channels;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Server
{
    /// <summary>
    /// The <see cref="RemotingServer"/> is a concrete implementation of <see cref="IRemotingServer"/>.
    /// Represents the overall remoting server implementation managing the lifetime of its encapsulated objects.
    /// </summary>
    /// <remarks>
    /// This implementation contains all the overall server objects like the channel, container, and object dictionary.
    /// </remarks>
    public class RemotingServer : IRemotingServer, IDisposable, IRemotingServerInitialize
    {
        /// <summary>
        /// Owned by this server: Dispose disposes the container, so everything resolved from it
        /// ends with the server.
        /// </summary>
        private IDIContainer mContainer = null;
        /// <summary>
        /// Injected by the container that registers it as a singleton, so registrations and counts
        /// here are the same ones the other server services use.
        /// </summary>
        private IServerObjectDictionary mServerObjectDictionary = null;

        /// <summary>
        /// Initializes a new instance of the <see cref="RemotingServer"/> class.
        /// </summary>
        /// <param name="container">The container managing the services for this server.</param>
        /// <param name="serverObjectDictionary">The server object dictionary.</param>
        /// <param name="serverChannel">The server channel generic dependency.</param>
        public RemotingServer(IDIContainer container, IServerObjectDictionary serverObjectDictionary, IServerChannel serverChannel)
        {
            mContainer = container;
            mServerObjectDictionary = serverObjectDictionary;
            Channel = serverChannel;
        }

        /// <summary>
        /// Initializes the specified server name.
        /// </summary>
        /// <param name="serverName">
        /// The name of the server. The server name must be unique on the machine for the channel
        /// sub-components. Attempting to create a server with the same name on a machine will throw an
        /// <see cref="T:System.ArgumentException" /> if the channel sub-components have not been properly closed/disposed
        /// by calling <see cref="M:Torrovio.Shared.Remoting.Server.IRemotingServer.Close" /> or <see cref="M:System.IDisposable.Dispose" />
        /// methods. Use the IPC channel name as the server name to be unique from the channel name.
        /// Use a base repository path name for the HTTP URL and machine name:port combination that is unique across the network.
        /// </param>
        /// <exception cref="ArgumentNullException">serverName is null or empty.</exception>
        public void Initialize(string serverName)
        {
            // Rejects blank names only; uniqueness of the name is not checked here.
            if (string.IsNullOrWhiteSpace(serverName))
            {
                throw new ArgumentNullException("serverName");
            }
            ServerName = serverName;
        }
        
        /// <summary>
        /// Gets the server name used to uniquely identify the server on its respective channel.
        /// </summary>
        /// <value>
        /// The name of the server.
        /// </value>
        public string ServerName { get; private set; }

        /// <summary>
        /// Registers object with the specified object ID that has to be unregistered manually and will be removed
        /// when so although the reference count remains.
        /// </summary>
        /// <param name="objectId">The object ID.</param>
        /// <param name="obj">The object.</param>
        /// <remarks>
        /// Use for registering root objects which cannot be numbered through pass by reference.  For example, new
        /// objects allocated and returned from methods including constructors.  These objects require a tethered
        /// relationship from which you can use to reference the new objects with for later invocations. As there
        /// is no way for a remote connection to create this tether.  Note, when passing by reference from the server to
        /// the client side; the remote proxies will generate their own id's and effectively take on their own identities.
        /// </remarks>
        public void RegisterObject(string objectId, object obj)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new ArgumentNullException("objectId");
            }
            if (obj == null)
            {
                throw new ArgumentNullException("obj");
            }
            // Passing true keeps MarkForRemoval false, so the object stays even after every
            // reference is released, until UnregisterObject is called. A duplicate ID, or an
            // instance already added under another ID, throws ObjectRegistrationException.
            mServerObjectDictionary.Add(objectId, obj, true);
        }

        /// <summary>
        /// Unregisters the object, causing its removal when there are no references to it.
        /// </summary>
        /// <param name="objectId">The object ID.</param>
        /// <remarks>
        /// Unregisters an object registered manually with <see cref="RegisterObject(string, object)"/>.
        /// To be called when the object's explicitly defined life time has ended.  This will cause the
        /// object to be removed immediately if there are no outstanding references to it.  If there are
        /// references the object will be marked for removal and removed later when all the references are released.
        /// This will not throw exceptions or errors when an object is not registered correctly it will simply
        /// observe the method call; preventing errors in the server host application.
        /// </remarks>
        /// <exception cref="ArgumentNullException">objectId is null or empty.</exception>
        public void UnregisterObject(string objectId)
        {
            if (string.IsNullOrWhiteSpace(objectId))
            {
                throw new ArgumentNullException("objectId");
            }
            // Remove deletes the entry at once when it has no references and otherwise marks it so
            // the last Release deletes it; an unknown ID is only logged.
            mServerObjectDictionary.Remove(objectId);
        }
        
        /// <summary>
        /// Gets the count of the objects being served through this instance.  This does not include pass  by
        /// reference objects on the client that have not been accessed yet from the remote server.
        /// </summary>
        /// <value>
        /// The served object count.
        /// </value>
        public int ServedObjectCount { get { return mServerObjectDictionary.Count; } }

        /// <summary>
        /// Gets the count of the served objects that currently have reference counts of at least 1.
        /// This represents objects that are in use.
        /// </summary>
        /// <value>
        /// The acquired object count.
        /// </value>
        public int AcquiredObjectCount { get { return mServerObjectDictionary.AcquiredCount; } }

        /// <summary>
        /// Gets the instance's channel generic.
        /// </summary>
        /// <value>
        /// The channel.
        /// </value>
        public IServerChannel Channel { get; private set; }

        /// <summary>
        /// Opens this instance to listen for client requests on the specified channel.
        /// </summary>
        /// <returns>
        /// true if the server connection is opened successfully, otherwise; false if the remoting
        /// server is successfully opened after a short delay.  For configurations that establish
        /// multiple servers in the same process, only the first server that calls this method
        /// and successfully create the host; meaning this method is not only required but recommended
        /// to be the last call for server setup.  All servers for a given transport scheme will be
        /// listening on the same IP connection for that transport scheme until this method is called.
        /// Please check the <see cref="Torrovio.Shared.Remoting.Channels.IServerChannel"/> documentation
        /// that is being used for more information.
        /// </returns>
        public bool Open()
        {
            // Passes the name set by Initialize, which is still null if Initialize was skipped;
            // the bool result comes straight from the channel.
            return Channel.Open(ServerName);
        }

        /// <summary>
        /// Closes this instance from listening for client requests on the specified channel.
        /// </summary>
        public void Close()
        {
            // Closes only the channel; registered objects and their references stay in the
            // dictionary.
            Channel.Close();
        }

        #region IDisposable Support

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Order matters: the channel closes first so no request arrives while the dictionary
            // is being cleared, then the dictionary is emptied, and the container that created
            // both is disposed last.
            if (Channel != null)
            {
                Channel.Close();
                // Each field is set to null so a second Dispose call skips that step rather than
                // closing or disposing twice.
                Channel = null;
            }
            if (mServerObjectDictionary != null)
            {
                // ForceClear drops every entry without raising ObjectRemoved, even for objects
                // that clients still reference.
                mServerObjectDictionary.ForceClear();
                mServerObjectDictionary = null;
            }
            if (mContainer != null)
            {
                mContainer.Dispose();
                mContainer = null;
            }
        }

        #endregion IDisposable Support
    }
}
