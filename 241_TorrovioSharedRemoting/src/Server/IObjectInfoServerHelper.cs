/*
 * Turns ObjectInfo values received from a client back into actual objects, one at a time or as an
 * array.
 */
using System.Collections.Generic;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IObjectInfoServerHelper
    {
        object   GetActualObject(ObjectInfo objectInfo);
        object[] GetActualObjects(IEnumerable<ObjectInfo> objectInfos);
    }
}
