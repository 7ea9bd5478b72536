/*
 * Event data that carries the newly selected assembly to AssemblyChanged handlers.
 */
using System;

using Torrovio.RaltaRix.Services;

namespace Torrovio.Toolbox.Services
{
	public class AssemblyChangedEventArgs : EventArgs
	{
		public AssemblyChangedEventArgs(IAssembly assembly)
		{
			Assembly = assembly;
		}

		public IAssembly Assembly { get; set; }
	}
}
