using System;

namespace Torrovio.Design.Services
{
    /// <summary>
    /// Keeps the dependencies of design components up to date; started by the container at startup.
    /// </summary>
    public interface IComponentDependencyManagementService : IDisposable
    {
    }
}
