/*
 * Finds members on a type by name; methods and indexers are matched against the supplied
 * arguments, and the method lookup also reports a score for how well it matched.
 */
using System;
using System.Reflection;
using Torrovio.Shared.Remoting.Common;

namespace Torrovio.Shared.Remoting.Server
{
    public interface IMemberResolver
    {
        MethodInfo   GetBestMethod(Type type, string methodName, global::System.Collections.Generic.IEnumerable<ObjectInfo> paramObjectInfos, out double score);
        PropertyInfo GetProperty(Type type, string propertyName);
        EventInfo    GetEvent(Type type, string eventName);
        PropertyInfo GetIndexerProperty(Type type, global::System.Collections.Generic.IEnumerable<ObjectInfo> indexerObjectInfos);
    }
}
