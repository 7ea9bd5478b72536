/*
 * Starts a utility from a diagnostics service interface type and its pass-through arguments.
 */
using System;

namespace Torrovio.Robot.Diagnostics.Startup
{
    public interface IUtilityLauncher
    {
        void LaunchUtility(Type serviceType, string[] args);
    }
}
