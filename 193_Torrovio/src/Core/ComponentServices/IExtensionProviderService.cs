using System;
using System.Collections.Generic;
using System.Reflection;
using RaltaRix;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
    public interface IExtensionProviderService
    {
        void AddExtensionTypeProvider(IExtensionProvider extensionProvider);
        MethodInfo[] GetExtensionMethods(Type type);
    }
}
