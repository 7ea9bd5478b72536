using System;

namespace Torrovio.Updater.TypeManagement
{
    [Flags]
    public enum AssemblyResolverFlag
    {
        None = 0,
        AssemblyResolution = 1,
        UseLog4net = 2
    }
}
