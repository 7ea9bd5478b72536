using System;
using System.Reflection;

namespace Torrovio.Remoting
{
    /// <summary>
    /// Finds the interface or record type that an interface id sent through IPC stands for.
    /// </summary>
    public interface IInterfaceIdResolutionService
    {
        void AddAssembly(Assembly assembly);

        Type GetType(Guid iid);

        void UpdateIIDMap(Type type);
    }
}
