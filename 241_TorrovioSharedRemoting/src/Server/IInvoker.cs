/*
 * Server-side contract that performs property, method and indexer access on the object registered
 * under an id, taking arguments as ObjectInfo values and returning a ReturnInfo result.
 */
using System.Collections.Generic;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IInvoker
    {
        ReturnInfo GetProperty(string objectId, string propertyName);
        ReturnInfo SetProperty(string objectId, string propertyName, ObjectInfo valueObjectInfo);
        ReturnInfo InvokeMethod(string objectId, string methodName, IEnumerable<ObjectInfo> paramObjectInfos);
        ReturnInfo GetIndexValue(string objectId, IEnumerable<ObjectInfo> indexerObjectInfos);
        ReturnInfo SetIndexValue(string objectId, IEnumerable<ObjectInfo> indexerObjectInfos, ObjectInfo valueObjectInfo);
    }
}
