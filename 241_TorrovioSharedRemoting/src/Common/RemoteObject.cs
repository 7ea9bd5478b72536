/*
 * Wraps an IProxyObject as a dynamic object, so member reads and writes, method calls and indexer
 * access on a dynamic variable are forwarded to the proxy. On the way out, any RemoteObject
 * argument is replaced by its proxy. On the way back, any IProxyObject result or written-back
 * argument is wrapped in a new RemoteObject, so callers only see wrappers. Equality compares
 * client and remote IDs, enumeration goes through a remote GetEnumerator, and Dispose passes
 * disposal on to the proxy once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Dynamic;

namespace Torrovio.Shared.Remoting.Common
{
    /// <summary>
    /// Represents a dynamic type class that frontadds the proxy and converts exceptions thrown at runtime.
    /// </summary>
    public class RemoteObject : DynamicObject, IEnumerable, IDisposable
    {
        private bool mDisposed;

        #region Public
        protected internal IProxyObject Proxy { get; private set; } = null!;

        public RemoteObject( IProxyObject proxy )
        {
            this.Proxy = proxy ?? throw new ArgumentNullException( nameof( proxy ) );
        }

        [ExcludeFromCodeCoverage]
        ~RemoteObject()
        {
            this.Dispose( false );
        }
        #endregion

        #region Protected
        /// <summary>
        /// Only an explicit Dispose call (disposing true) disposes the proxy; the finalizer just
        /// sets the flag. The proxy reference is cleared before its Dispose runs, and mDisposed
        /// makes any later call do nothing.
        /// </summary>
        protected virtual void Dispose( bool disposing )
        {
            if ( !this.mDisposed )
            {
                if ( disposing && this.Proxy is not null )
                {
                    var tempProxy = this.Proxy;
                    this.Proxy = null!;
                    tempProxy.Dispose();
                }
                this.mDisposed = true;
            }
        }
        #endregion

        #region Dynamic Members
        /// <summary>
        /// Every dynamic hook returns true, so the binder never reports a missing member itself;
        /// errors from the proxy propagate as exceptions.
        /// </summary>
        public override bool TryGetMember( GetMemberBinder binder, out object? result )
        {
            return this.TryGetProperty( binder.Name, out result );
        }

        public override bool TrySetMember( SetMemberBinder binder, object? value )
        {
            return this.TrySetProperty( binder.Name, value );
        }

        public override bool TryInvokeMember( InvokeMemberBinder binder, object?[]? inputValues, out object? result )
        {
            return this.TryInvokeMethod( binder.Name, inputValues, out result );
        }

        public override bool TryGetIndex( GetIndexBinder binder, object?[]? indexValues, out object? result )
        {
            this.PreProcessValueList( indexValues );
            // Index arguments that are RemoteObjects are replaced in the binder's array in place,
            // and they are not re-wrapped afterwards.
            var value = this.Proxy.GetIndexValue( indexValues! );
            result = this.ProcessReturnValue( value );
            return true;
        }

        public override bool TrySetIndex( SetIndexBinder binder, object?[]? indexValues, object? value )
        {
            value = this.PreProcessValue( value );

            this.PreProcessValueList( indexValues );

            this.Proxy.SetIndexValue( indexValues!, value! );
            return true;
        }
        #endregion

        #region IEnumerable
        public IEnumerator GetEnumerator()
        {
            // Calls the remote GetEnumerator with no arguments; a result that is not a proxy,
            // including null, is rejected.
            if ( this.Proxy.InvokeMethod( "GetEnumerator", null! ) is not IProxyObject proxyEnumerator )
            {
                throw new ApplicationException( "Object does not implement IEnumerator" );
            }
            return new RemoteEnumerator( new RemoteObject( proxyEnumerator ) );
        }

        /// <summary>
        /// Current, MoveNext and Reset go through dynamic binding on the wrapped RemoteObject, so
        /// every step is a remote call. Dispose reaches the RemoteObject's Dispose, which disposes
        /// the enumerator proxy.
        /// </summary>
        private class RemoteEnumerator : IEnumerator, IDisposable
        {
            private readonly object mEnumerator;

            public RemoteEnumerator( object enumerator )
            {
                this.mEnumerator = enumerator;
            }

            public object Current => ( (dynamic) this.mEnumerator ).Current;

            public bool MoveNext()
            {
                return ( (dynamic) this.mEnumerator ).MoveNext();
            }

            public void Reset()
            {
                ( (dynamic) this.mEnumerator ).Reset();
            }

            public void Dispose()
            {
                ( this.mEnumerator as IDisposable )?.Dispose();
            }
        }
        #endregion

        #region Private

        protected bool TryGetProperty( string memberName, out object? result )
        {
            object? value = this.Proxy.GetProperty( memberName );
            result = this.ProcessReturnValue( value );
            return true;
        }

        protected bool TrySetProperty( string memberName, object? value )
        {
            value = this.PreProcessValue( value );
            this.Proxy.SetProperty( memberName, value! );
            return true;
        }

        /// <summary>
        /// PreProcessValueList rewrites the caller's array in place, and PostProcessValueList
        /// re-wraps it after the call, so out or ref results that are proxies arrive as
        /// RemoteObjects. A RemoteObject passed in comes back as a new wrapper around the same
        /// proxy rather than the original instance, and Compare still treats the two as equal.
        /// </summary>
        protected bool TryInvokeMethod( string memberName, object?[]? inputValues, out object? result )
        {
            this.PreProcessValueList( inputValues );
            object? value = this.Proxy.InvokeMethod( memberName, inputValues! );
            result = this.ProcessReturnValue( value );
            this.PostProcessValueList( inputValues );
            return true;
        }

        /// <summary>
        /// Two objects are equal when they are the same instance, when both are null, or when
        /// ClientId and RemoteId both match. For example, two wrappers around different proxies
        /// with ClientId c1 and RemoteId r7 compare equal.
        /// </summary>
        protected static bool Compare( RemoteObject? obj1, RemoteObject? obj2 )
        {
            if ( ReferenceEquals( obj1, obj2 ) )
            {
                return true;
            }
            else if ( obj1 is null || obj2 is null )
            {
                return false;
            }
            else
            {
                if ( obj1.Proxy.ClientId != obj2.Proxy.ClientId )
                {
                    return false;
                }
                return obj1.Proxy.RemoteId == obj2.Proxy.RemoteId;
            }
        }
        #endregion

        #region operator overrides

        public static bool operator ==( RemoteObject a, RemoteObject b )
        {
            return Compare( a, b );
        }

        public static bool operator !=( RemoteObject a, RemoteObject b )
        {
            return !Compare( a, b );
        }

        public override bool Equals( object? obj )
        {
            return Compare( this, obj as RemoteObject );
        }

        /// <summary>
        /// Asks the remote object for its hash code, so each call is a round trip and the result is
        /// unboxed as int.
        /// </summary>
        public override int GetHashCode()
        {
            if ( this.TryInvokeMethod( "GetHashCode", null, out var result ) )
            {
                return (int) result!;
            }

            return base.GetHashCode();
        }

        #endregion

        #region IDisposable
        public void Dispose()
        {
            this.Dispose( true );
            GC.SuppressFinalize( this );
        }
        #endregion

        #region RemoteObject processing
        private object? PreProcessValue( object? value )
        {
            if ( value is RemoteObject remoteValue )
            {
                value = remoteValue.Proxy;
            }

            return value;
        }

        private void PreProcessValueList( object?[]? values )
        {
            if ( values is null )
            {
                return;
            }

            for ( int i = 0; i < values.Length; i++ )
            {
                if ( values[ i ] is RemoteObject remoteValue )
                {
                    values[ i ] = remoteValue.Proxy;
                }
            }
        }

        private object? ProcessReturnValue( object? result )
        {
            if ( result is IProxyObject proxyResult )
            {
                return new RemoteObject( proxyResult );
            }

            return result;
        }

        private void PostProcessValueList( object?[]? values )
        {
            if ( values is null )
            {
                return;
            }
            for ( int i = 0; i < values.Length; i++ )
            {
                if ( values[ i ] is IProxyObject proxyValue )
                {
                    values[ i ] = new RemoteObject( proxyValue );
                }
            }
        }
        #endregion
    }
}
