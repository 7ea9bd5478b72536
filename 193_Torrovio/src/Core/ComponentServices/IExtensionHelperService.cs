using System;
using System.Diagnostics.CodeAnalysis;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Core.ComponentServices
{
    public interface IExtensionHelperService
    {
        void Initialize();
        Type[] GetExtensionTypes(object instance);
    }
}
