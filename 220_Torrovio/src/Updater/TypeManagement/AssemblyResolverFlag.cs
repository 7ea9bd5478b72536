/*
 * Resolver option flags. The values are distinct bits, so they combine with |, and None is zero.
 */
using System;

namespace Torrovio.Updater.TypeManagement
{
	[Flags]
	internal enum AssemblyResolverFlag
	{
		None = 0,
		AssemblyResolution = 1,
		UseLog4net = 2,
		PrioritizeSubfolders = 4
	}
}
