/*
 * Upgrade entry point: Initialize prepares a DI container with the required assemblies,
 * PerformUpgrade runs the upgrade and either throws or returns false on error, and LineWritten
 * relays console output.
 */
using Torrovio.Shared;
using Torrovio.Tools.Services;
using System.Collections.Generic;
using System.Reflection;

namespace Torrovio.LegacyUpgrade.Shared.Services
{
    public interface IUpgradeLauncher
    {
        event EventHandler<ConsoleLineEventArgs> LineWritten;

        bool PerformUpgrade(UpgradeOptions options, IEnumerable<string> args, Assembly[] requiredAssemblies, bool throwOnError, out string? projectFile);

        void Initialize(IDIContainer container, UpgradeOptions options, params Assembly[] requiredAssemblies);
    }
}
