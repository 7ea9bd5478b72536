using System;
using Torrovio.RaltaRix;

namespace Torrovio.Design.Services;

/// <summary>
/// Watches moves of workspace items; the container initializes it at startup and disposes it.
/// </summary>
public interface IWorkspaceItemMoveMonitor : IStartupInitialization, IDisposable
{
}
