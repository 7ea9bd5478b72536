/*
 * Turns incoming ObjectInfo argument descriptions into the server-side objects a call will use.
 * References are resolved to live instances in the server object dictionary; all other values are
 * rebuilt by the general object info helper.
 */
using Torrovio.Shared.Remoting.Common;
using Torrovio.Shared.Remoting.Services;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Shared.Remoting.Server
{
    /// <summary>
    /// Extends the object information helper with server side specific functionality.
    /// </summary>
    public class ObjectInfoServerHelper : IObjectInfoServerHelper
    {
        private readonly IObjectInfoHelper mObjectInfoHelper;
        private readonly IServerObjectDictionary mServerObjectDictionary;

        /// <summary>
        /// Initializes a new instance of the <see cref="ObjectInfoServerHelper"/> class.
        /// </summary>
        /// <param name="objectInfoHelper">The object information helper.</param>
        /// <param name="serverObjectDictionary">The server object dictionary.</param>
        public ObjectInfoServerHelper(IObjectInfoHelper objectInfoHelper, IServerObjectDictionary serverObjectDictionary)
        {
            mObjectInfoHelper = objectInfoHelper;
            mServerObjectDictionary = serverObjectDictionary;
        }

        /// <summary>
        /// Gets the actual object represented by the specified <see cref="ObjectInfo" />.
        /// </summary>
        /// <param name="objectInfo">The object information.</param>
        /// <returns>
        /// The actual object.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">objectInfo is null.</exception>
        public object GetActualObject(ObjectInfo objectInfo)
        {
            if (objectInfo == null)
            {
                throw new ArgumentNullException("objectInfo");
            }
            // A reference ID names an object this server already holds, so the instance itself is
            // returned, not a copy rebuilt from the message; ServerObjectDictionary.Get throws
            // ObjectNotFoundException for an unknown ID.
            if (objectInfo.IsReference)
            {
                // if this object is a reference we're looking for the object in the dictionary
                return mServerObjectDictionary.Get(objectInfo.Id);
            }
            return mObjectInfoHelper.ConvertToActualObject(objectInfo);
        }

        /// <summary>
        /// Gets the actual objects for the specified list of <see cref="ObjectInfo" /> instances.
        /// </summary>
        /// <param name="objectInfos">The object infos.</param>
        /// <returns>
        /// The list of actual objects.
        /// </returns>
        /// <exception cref="System.ArgumentNullException">objectInfos is null.</exception>
        public object[] GetActualObjects(IEnumerable<ObjectInfo> objectInfos)
        {
            if (objectInfos == null)
            {
                throw new ArgumentNullException("objectInfos");
            }
            // The array keeps the input order and length, so slot i matches argument i, and an
            // empty sequence gives an empty array.
            var objs = new object[objectInfos.Count()];
            // this has to be this way because out params won't transmit via lists
            for (int i = 0; i < objectInfos.Count(); i++)
            {
                // Each element goes through GetActualObject, so a null element throws
                // ArgumentNullException and no array is returned.
                objs[i] = GetActualObject(objectInfos.ElementAt(i));
            }
            return objs;
        }
    }
}
