/*
 * Turns ObjectInfo back into objects, optionally of a given type, and reads a ReturnInfo's value
 * or the exception to rethrow.
 */
using System;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IObjectInfoHelper
    {
        object     ConvertToActualObject(ObjectInfo objectInfo);
        object     ConvertToActualObject(ObjectInfo objectInfo, Type type);
        ObjectInfo Validate(ReturnInfo returnInfo);
        Exception  GetRethrowException(ReturnInfo returnInfo);
    }
}
