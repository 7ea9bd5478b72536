using System;
using System.Linq;
using System.Reflection;
using RaltaRix;
using RaltaRix.Automation;
using RaltaRix.CrossPlatform.Prototypes;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
    public interface IMemberPrototypeService
    {
        PropertyInfo GetMatchingProperty(Type type, PropertyPrototypeSlim prototype, bool throwIfNotFound = true);
        MethodInfo GetMatchingMethod(Type type, MethodPrototypeSlim prototype, bool throwIfNotFound = true);
        EventInfo GetMatchingEvent(Type type, EventPrototypeSlim prototype, bool throwIfNotFound = true);
    }
}
