/*
 * Bit flags, combinable with bitwise OR; None (zero) means no option is set.
 */
namespace Torrovio.Updater.TypeManagement
{
    [System.Flags]
    internal enum AssemblyResolverFlag
    {
        None = 0x0,

        AssemblyResolution = 0x1,

        UseLog4net = 0x2, 

        PrioritizeSubfolders = 0x4
    }
}
