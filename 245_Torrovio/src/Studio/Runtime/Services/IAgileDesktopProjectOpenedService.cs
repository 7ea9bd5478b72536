using System;

namespace Torrovio.Studio.Runtime.Services
{
    /// <summary>
    /// Starts the agile desktop when a project that asks for it is opened; disposing it stops listening.
    /// </summary>
    public interface IAgileDesktopProjectOpenedService : IDisposable
    {
    }
}
