using System;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.RaltaRix.Services
{
    /// <summary>
    /// Gives the script methods that can be called on a type.
    /// </summary>
    public interface IScriptMethodService
    {
        IEnumerable<MethodInfo> GetScriptMethods(Type objectType);
    }
}
