using System;
using System.ComponentModel;
using System.Linq;
using RaltaRix;
using RaltaRix.Reflection;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace Torrovio.Core.ComponentServices
{
    public interface ITypeInfoHelperService
    {
        T GetPropertyValue<T>(IComponent typeInfoComp, string propertyName);
    }
}
