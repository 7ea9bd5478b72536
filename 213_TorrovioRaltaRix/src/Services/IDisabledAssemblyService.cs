/*
 * Declares a disabled flag per assembly: Disable sets it and IsDisabled reads it.
 */
using System.Reflection;

namespace Torrovio.RaltaRix.Services
{
    public interface IDisabledAssemblyService
    {
        bool IsDisabled( Assembly assembly);
        void Disable( Assembly assembly);
    }
}
