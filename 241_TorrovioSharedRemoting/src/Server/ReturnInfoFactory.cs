/*
 * Builds the ReturnInfo messages sent back to clients when a call finishes: a success that carries
 * the encoded result, a bare success, an error text, or a caught exception. For results that must
 * travel as remote references, CreateReturnInfo first adds the value to the server object
 * dictionary so it is present when the ObjectInfo factory encodes it. The factory keeps no state
 * beyond its two injected services.
 */
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Services;
using System;

namespace Torrovio.Shared.Remoting.Server
{
    /// <summary>
    /// Creates <see cref="ReturnInfo"/> instances for use in messages.  The return info indicates to clients that a call
    /// is complete and if there was a return value it's encapsulated as either a primitive message or remote reference.
    /// </summary>
    public class ReturnInfoFactory : IReturnInfoFactory
    {
        private readonly IObjectInfoFactory mObjectInfoFactory;
        private readonly IServerObjectDictionary mServerObjectDictionary;

        /// <summary>
        /// Initializes the a new <see cref="ReturnInfoFactory"/> instance.
        /// </summary>
        /// <param name="objectInfoFactory">The object information factory.</param>
        /// <param name="serverObjectDictionary">The server object dictionary.</param>
        public ReturnInfoFactory(IObjectInfoFactory objectInfoFactory, IServerObjectDictionary serverObjectDictionary)
        {
            mObjectInfoFactory = objectInfoFactory;
            mServerObjectDictionary = serverObjectDictionary;
        }

        /// <summary>
        /// Creates the return information.
        /// </summary>
        /// <param name="returnValue">The return value.</param>
        /// <param name="returnType">The return type.  This cannot be obtained from the return value as the return value is usually
        /// object because the return type varies.  It is important that you pass the actual return type defined by an interface method.</param>
        /// <param name="forceComplex">If set to true the return info will be forced to encode the data as complex even if the data is
        /// a primitive type.  This is primarily used for allocating new objects with constructors.  By default, value types except strings
        /// are never passed by reference.</param>
        /// <returns>
        /// The a new <see cref="ReturnInfo" /> instance.
        /// </returns>
        public ReturnInfo CreateReturnInfo(object returnValue, Type returnType, bool forceComplex = false)
        {
            // if we're forcing complex it is because we want to serialize a value (int, string, etc.) as a
            // complex object across the wire but it must also be added as a complex object so the remote server
            // can access the actual object behind a proxy, it does that so if there is a user object the user probably created
            // it within a constructor and requires that the object be associated with a server object id from here otherwise it will
            // just be an absolute value and there will be no remote object dictionary entry which will cause unexpected results on the client side
            // for example, there would be no lifetime management support since the value would be null. Remote references to remote ids must also have
            // local instance objects because the local remoting server is the owner of those remote id's.  for example, if the server gets back
            // def proxy 1 with id 5 and sends it to a new client with no knowledge of the initial proxy 1, this object would not be accessible
            // unless it is added with no problem since the object is unique
            if (forceComplex && !mServerObjectDictionary.Contains(returnValue))
            {
                // internally the server assumes lifetime management support when this call is received
                // externally the client-side assumes a normal returned object with no further tethered object lifetime management
                mServerObjectDictionary.Add(Guid.NewGuid().ToString(), returnValue, false);
                // false means the lifetime is not explicitly managed 
            }

            // When forceComplex is set, a value not yet in the dictionary has been added under a
            // new GUID ID with registered false. Its entry therefore starts with MarkForRemoval
            // true and is deleted once a Release or client cleanup leaves it with no references.
            // An object already in the dictionary keeps its existing ID. Contains throws on null,
            // so forceComplex needs a non-null value.
            ObjectInfo returnObjectInfo = mObjectInfoFactory.CreateObjectInfo(returnValue, returnType);
            // Success with ResultObjectInfo set tells the client that a value came back, unlike
            // CreateSuccessReturnInfo, which leaves it unset.
            return new ReturnInfo { ResultObjectInfo = returnObjectInfo, Status = ResultStatus.Success };
        }

        /// <summary>
        /// Creates a generic success return informaton.  This information just indicates to clients that a call is complete.
        /// </summary>
        /// <returns>
        /// A new <see cref="ReturnInfo" /> instance.
        /// </returns>
        public ReturnInfo CreateSuccessReturnInfo()
        {
            // ResultObjectInfo stays unset, so the client receives only the completion status.
            return new ReturnInfo { Status = ResultStatus.Success };
        }

        /// <summary>
        /// Creates the an error <see cref="ReturnInfo" /> instance.
        /// </summary>
        /// <param name="errorMessage">The error message.</param>
        /// <returns>
        /// The return information as an error status.
        /// </returns>
        public ReturnInfo CreateErrorReturnInfo(string errorMessage)
        {
            // Only the message is set; ErrorDetails and ExceptionType stay unset, which tells
            // plain errors apart from exception results.
            return new ReturnInfo { Status = ResultStatus.Error, ErrorMessage = errorMessage };
        }

        /// <summary>
        /// Creates an exception <see cref="ReturnInfo"/> instance.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <returns>
        /// The a new instance of <see cref="ReturnInfo"/>.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">exception</exception>
        public ReturnInfo CreateExceptionReturnInfo(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException("exception");
            }
            // ErrorDetails takes exception.ToString(), which includes the type, message, stack
            // trace and inner exceptions; ExceptionType carries the full type name so the client
            // can tell which exception was raised.
            return new ReturnInfo { Status = ResultStatus.Error, ErrorMessage = exception.Message, ErrorDetails = exception.ToString(), ExceptionType = exception.GetType().FullName };
        }
    }
}
