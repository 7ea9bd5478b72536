using System;
using System.Collections.Generic;
using System.Linq;
using Torrovio.Shared.Remoting.Exceptions;
using Torrovio.Shared.Remoting.Client;
using Torrovio.Shared.Remoting.Services;

namespace Torrovio.Shared.Remoting.Common
{
    /// <summary>
    /// A proxy class representing an external object with matching method and 
    /// properties in the other process. The ssids are seamlessly communicated and data is serialized by proxy 
    /// internally. This is session state aware.
    /// </summary>
    public class ProxyObject : IProxyObject, IDisposable, IProxyInitialize
    {
        /// <summary>
        /// Carries every remote request; each call passes this proxy itself along with the
        /// operation data.
        /// </summary>
        private readonly IDispatcher mDispatcher;
        /// <summary>
        /// Checks each ReturnInfo and converts non-reference ObjectInfo values back to ordinary
        /// objects.
        /// </summary>
        private readonly IObjectInfoHelper mObjectInfoHelper;
        /// <summary>
        /// Turns outgoing arguments and values into ObjectInfo before they are sent.
        /// </summary>
        private readonly IObjectInfoFactory mObjectInfoFactory;
        /// <summary>
        /// Builds proxies for ObjectInfo results that are references to remote objects.
        /// </summary>
        private readonly IProxyObjectFactory mProxyObjectFactory;
        private readonly Torrovio.Shared.ILogger mLogger;

        public ProxyObject( IDispatcher dispatcher, IObjectInfoHelper objectInfoHelper, IObjectInfoFactory objectInfoFactory, IProxyObjectFactory proxyObjectFactory, Torrovio.Shared.ILogger logger )
        {
            this.mDispatcher = dispatcher;
            this.mObjectInfoHelper = objectInfoHelper;
            this.mObjectInfoFactory = objectInfoFactory;
            this.mProxyObjectFactory = proxyObjectFactory;
            this.mLogger = logger;
        }

        /// <summary>
        /// Call this once after construction; until then Id, RemoteId and ClientId hold null
        /// despite their non-null types. Each ID must be non-blank, and a blank one throws
        /// ArgumentNullException before anything is assigned, so a failed call leaves the earlier
        /// values in place.
        /// </summary>
        public void Initialize( string proxyId, string remoteId, string clientId )
        {
            if ( string.IsNullOrWhiteSpace( proxyId ) )
            {
                throw new ArgumentNullException( nameof( proxyId ) );
            }
            if ( string.IsNullOrWhiteSpace( remoteId ) )
            {
                throw new ArgumentNullException( nameof( remoteId ) );
            }
            if ( string.IsNullOrWhiteSpace( clientId ) )
            {
                throw new ArgumentNullException( nameof( clientId ) );
            }

            this.Id = proxyId;
            this.RemoteId = remoteId;
            this.ClientId = clientId;
        }

        public string Id { get; private set; } = null!;

        public string RemoteId { get; private set; } = null!;

        public string ClientId { get; private set; } = null!;

        /// <summary>
        /// Not assigned in this class; only code inside the assembly can set it.
        /// </summary>
        public string Server { get; internal set; } = null!;

        public event EventHandler<RemoteEventArgs>? EventFired;

        public object GetProperty( string propertyName )
        {
            if ( string.IsNullOrWhiteSpace( propertyName ) )
            {
                throw new ArgumentNullException( nameof( propertyName ) );
            }

            ReturnInfo returnInfo;
            ObjectInfo returnObjectInfo;

            // Only the dispatcher call is wrapped, and its failures become
            // TorrovioRemotingException carrying RemoteId. Validate runs outside the try, so its
            // exceptions pass through unwrapped.
            try
            {
                returnInfo = this.mDispatcher.GetProperty( this, propertyName );
            }
            catch ( Exception ex )
            {
                throw new TorrovioRemotingException( "Error getting property value on remote object. RemoteId: " + this.RemoteId, ex, this.RemoteId );
            }

            // The validated ObjectInfo, not the raw ReturnInfo, is what gets converted to the
            // result.
            returnObjectInfo = this.mObjectInfoHelper.Validate( returnInfo );

            return this.ProcessObjectInfo( returnObjectInfo );
        }

        /// <summary>
        /// The value is serialized before the try block, so a failure in CreateObjectInfo reaches
        /// the caller unwrapped rather than as TorrovioRemotingException. Validate still runs on
        /// the reply, and its result is discarded.
        /// </summary>
        public void SetProperty( string propertyName, object value )
        {
            if ( string.IsNullOrWhiteSpace( propertyName ) )
            {
                throw new ArgumentNullException( nameof( propertyName ) );
            }

            ObjectInfo objectInfo = this.mObjectInfoFactory.CreateObjectInfo( value );
            ReturnInfo returnInfo;
            try
            {
                returnInfo = this.mDispatcher.SetProperty( this, propertyName, objectInfo );
            }
            catch ( Exception ex )
            {
                throw new TorrovioRemotingException( "Error setting property value on remote object. RemoteId: " + this.RemoteId, ex, this.RemoteId );
            }

            this.mObjectInfoHelper.Validate( returnInfo );
        }

        /// <summary>
        /// paramValues is the caller's own array, and out and ref results are written back into it
        /// by position.
        /// </summary>
        public object InvokeMethod( string methodName, object[] paramValues )
        {
            if ( string.IsNullOrWhiteSpace( methodName ) )
            {
                throw new ArgumentNullException( nameof( methodName ) );
            }

            var paramInfoList = this.mObjectInfoFactory.CreateObjectInfoList( paramValues );
            ReturnInfo returnInfo;

            try
            {
                returnInfo = this.mDispatcher.InvokeMethod( this, methodName, paramInfoList );
            }
            catch ( Exception ex )
            {
                throw new TorrovioRemotingException( "Error invoking method on remote object. RemoteId: " + this.RemoteId, ex, this.RemoteId );
            }

            var returnObjectInfo = this.mObjectInfoHelper.Validate( returnInfo );

            // Each OutParamInfo names the argument slot it replaces. For a remote M(int a, out
            // string b), an entry with Index 1 overwrites paramValues[1] with the returned string,
            // or with a new proxy if the value is a reference. Slots are written before the return
            // value is processed, so a failure there leaves the array already updated.
            foreach ( var outParamInfo in returnInfo.OutParamInfos )
            {
                paramValues[ outParamInfo.Index ] = this.ProcessObjectInfo( outParamInfo.ValueInfo );
            }

            return this.ProcessObjectInfo( returnObjectInfo );
        }

        public object GetIndexValue( IEnumerable<object> indexValues )
        {
            if ( indexValues is null )
            {
                throw new ArgumentNullException( nameof( indexValues ) );
            }

            var indexValuesObjectInfoList = this.mObjectInfoFactory.CreateObjectInfoList( indexValues );
            ReturnInfo returnInfo;

            try
            {
                returnInfo = this.mDispatcher.GetIndexValue( this, indexValuesObjectInfoList );
            }
            catch ( Exception ex )
            {
                // Unlike the other calls, this message text omits the RemoteId, though the
                // RemoteId is still passed as ObjectId.
                throw new TorrovioRemotingException( "Error getting index value on remote object.", ex, this.RemoteId );
            }

            var returnObjectInfo = this.mObjectInfoHelper.Validate( returnInfo );

            return this.ProcessObjectInfo( returnObjectInfo );
        }

        public void SetIndexValue( IEnumerable<object> indexValues, object value )
        {
            if ( indexValues is null )
            {
                throw new ArgumentNullException( nameof( indexValues ) );
            }

            var indexValueObjectInfoList = this.mObjectInfoFactory.CreateObjectInfoList( indexValues );
            // A RemoteObject wrapper is unwrapped to its IProxyObject so the factory sees the
            // proxy and not the dynamic wrapper; the index values are passed on as given.
            if ( value is RemoteObject remoteValue )
            {
                value = remoteValue.Proxy;
            }
            var valueObjectInfo = this.mObjectInfoFactory.CreateObjectInfo( value );
            ReturnInfo returnInfo;

            try
            {
                returnInfo = this.mDispatcher.SetIndexValue( this, indexValueObjectInfoList, valueObjectInfo );
            }
            catch ( Exception ex )
            {
                throw new TorrovioRemotingException( "Error setting index value on remote object. RemoteId: " + this.RemoteId, ex, this.RemoteId );
            }

            this.mObjectInfoHelper.Validate( returnInfo );
        }

        public void SubscribeToEvent( string eventName )
        {
            if ( string.IsNullOrWhiteSpace( eventName ) )
            {
                throw new ArgumentNullException( nameof( eventName ) );
            }

            // There is no try block here, so dispatcher failures reach the caller unwrapped.
            this.mDispatcher.SubscribeToEvent( this, eventName );
        }

        public void UnsubscribeFromEvent( string eventName )
        {
            if ( string.IsNullOrWhiteSpace( eventName ) )
            {
                throw new ArgumentNullException( nameof( eventName ) );
            }

            this.mDispatcher.UnsubscribeFromEvent( this, eventName );
        }

        /// <summary>
        /// Entry point for an event raised on the remote object; modifiedEventArgProps hands the
        /// handler-editable argument values back to the caller.
        /// </summary>
        public void OnEventFired( string eventName, ObjectInfo senderObjectInfo, IEnumerable<EventArgPropertyInfo> eventArgPropertyInfoList, out Dictionary<string, object?> modifiedEventArgProps )
        {
            if ( string.IsNullOrWhiteSpace( eventName ) )
            {
                throw new ArgumentNullException( nameof( eventName ) );
            }
            if ( eventArgPropertyInfoList is null )
            {
                throw new ArgumentNullException( nameof( eventArgPropertyInfoList ) );
            }

            // Initialize to avoid compiler error: Use of unassigned out parameter
            modifiedEventArgProps = new Dictionary<string, object?>();

            // With no local handler, nothing is deserialized and the out dictionary stays empty.
            if ( this.EventFired is null )
            {
                return;
            }

            try
            {
                // Reference values become new proxies through ProcessObjectInfo, so the sender and
                // any object arguments are live proxies rather than copies.
                var sender = this.ProcessObjectInfo( senderObjectInfo );

                var eventArgProps = new Dictionary<string, object?>();
                foreach ( var x in eventArgPropertyInfoList )
                {
                    // Add throws on a duplicate PropertyName; that lands in the catch below, which
                    // logs the error and leaves the out dictionary empty.
                    eventArgProps.Add( x.PropertyName, this.ProcessObjectInfo( x.ValueObjectInfo ) );
                }

                this.EventFired.Invoke( sender, new RemoteEventArgs( eventName, senderObjectInfo, eventArgProps ) );

                // Only properties flagged CanBeModified are reported back, and they are read from
                // eventArgProps after the handlers have run. If a handler throws, the catch skips
                // this loop and the out dictionary stays empty.
                foreach ( var item in eventArgPropertyInfoList.Where( e => e.CanBeModified ) )
                {
                    modifiedEventArgProps.Add( item.PropertyName, eventArgProps[ item.PropertyName ] );
                }
            }
            catch ( Exception ex )
            {
                // ROM: 02719919
                // to avoid the app client to break while processing the events during RPA activity run .
                this.mLogger.LogError<ProxyObject>( RemotingLoggerConstants.Remoting, ex, "Exception while handling incoming " + eventName + " event for sender with ID " + senderObjectInfo.Id + " and type " + senderObjectInfo.TypeName );
            }
        }

        /// <summary>
        /// Releases the remote object only while the dispatcher reports a connection; when
        /// disconnected, nothing is sent.
        /// </summary>
        public void Dispose()
        {
            if ( this.mDispatcher.IsConnected )
            {
                this.mDispatcher.ReleaseObject( this );
            }
        }

        /// <summary>
        /// Null input throws ApplicationException. A reference becomes a proxy built under this
        /// proxy's ClientId, so objects reached through this one share its client, and an
        /// ObjectInfo that cannot be proxied throws TorrovioRemotingException with its Id. Any
        /// other value is converted to an ordinary object by the helper.
        /// </summary>
        private object? ProcessObjectInfo( ObjectInfo objectInfo )
        {
            if ( objectInfo is null )
            {
                throw new ApplicationException( "Expecting ObjectInfo but received null value." );
            }

            if ( objectInfo.IsReference )
            {
                if ( this.mProxyObjectFactory.TryCreateProxy( objectInfo.Id, this.ClientId, out var proxyObject ) )
                {
                    return proxyObject;
                }

                throw new TorrovioRemotingException( $"Unable to create proxy to remote object with Id: '{objectInfo.Id}'", objectInfo.Id );
            }

            return this.mObjectInfoHelper.ConvertToActualObject( objectInfo );
        }
    }
}
