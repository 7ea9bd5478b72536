using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.RaltaRix
{
    /// <summary>
    /// Supplies extension methods that apply to a type.
    /// </summary>
    public interface IExtensionProvider
    {
        IEnumerable<MethodInfo> GetExtensionMethods(Type type);
    }
}
