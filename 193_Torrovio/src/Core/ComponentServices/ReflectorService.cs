/*
 * Wraps the static Reflector helpers behind IReflectorService so that they can be injected, as the
 * member service does. Every method passes its arguments straight through and returns Reflector's
 * result unchanged, adding no caching, checks or state of its own.
 */
using System;
using System.Reflection;
using Torrovio.Core;
using RaltaRix.Reflection;
using Torrovio.RaltaRix.Services;

namespace Torrovio.Core.ComponentServices
{   
    [Torrovio.RaltaRix.Service(typeof(IReflectorService))]
    public class ReflectorService: IReflectorService
    {
        public PropertyInfo[] GetProperties(object instance)
        {
            return Reflector.GetProperties(instance);
        }

        public PropertyInfo GetProperty(string name, object instance)
        {
            return Reflector.GetProperty(name, instance);
        }

        public MethodInfo[] GetMethods(object instance)
        {
            return Reflector.GetMethods(instance);
        }

        public EventInfo[] GetEvents(object instance)
        {
            return Reflector.GetEvents(instance);
        }
        
        public EventInfo GetEvent(string name, object instance)
        {
            return Reflector.GetEvent(name, instance);
        }

        /// <summary>
        /// The member service treats a null result from this method as "no type" and returns empty
        /// lists instead of reflecting.
        /// </summary>
        public Type GetTypeFromInstance(object instance)
        {
            return Reflector.GetTypeFromInstance(instance);
        }

        public Type GetFundamentalTypeFromInstance(object instance)
        {
            return Reflector.GetFundamentalTypeFromInstance(instance);
        }

        public bool IsLowestProperty(Type type, PropertyInfo propInfo)
        {
            return Reflector.IsLowestProperty(type, propInfo);
        }

        public PropertyInfo[] GetSystemProperties(object instance)
        {
            return Reflector.GetSystemProperties(instance);
        }

        public MethodInfo[] GetSystemMethods(object instance)
        {
            return Reflector.GetSystemMethods(instance);
        }

        /// <summary>
        /// C# picks this overload only when the argument's static type is Type, so an object
        /// variable that holds a Type goes to the instance overload above.
        /// </summary>
        public MethodInfo[] GetSystemMethods(Type type)
        {
            return Reflector.GetSystemMethods(type);
        }

        public MethodInfo[] GetDynamicMethods(object instance)
        {
            return Reflector.GetDynamicMethods(instance);
        }
    }
}
