using System;
using System.Reflection;
using Torrovio.Core;
using RaltaRix.Reflection;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.ComponentServices
{
    public interface IReflectorService
    {
        PropertyInfo[] GetProperties(object instance);
        PropertyInfo GetProperty(string name, object instance);
        MethodInfo[] GetMethods(object instance);
        EventInfo[] GetEvents(object instance);
        EventInfo GetEvent(string name, object instance);
        Type GetTypeFromInstance(object instance);
        Type GetFundamentalTypeFromInstance(object instance);
        bool IsLowestProperty(Type type, PropertyInfo propInfo);
        PropertyInfo[] GetSystemProperties(object instance);
        MethodInfo[] GetSystemMethods(object instance);
        MethodInfo[] GetSystemMethods(Type type);
        MethodInfo[] GetDynamicMethods(object instance);
    }
}
