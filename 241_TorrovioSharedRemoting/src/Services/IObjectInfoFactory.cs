/*
 * Wraps values as ObjectInfo, optionally with an explicit instance type, and can wrap a whole
 * sequence at once.
 */
using System;
using System.Collections.Generic;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IObjectInfoFactory
    {
        ObjectInfo              CreateObjectInfo(object value);
        ObjectInfo              CreateObjectInfo(object value, Type instanceType);
        IEnumerable<ObjectInfo> CreateObjectInfoList(IEnumerable<object> values);
    }
}
