using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.Core.ServiceManagement.Models
{
	/// <summary>
	/// Service assembly entry.
	/// </summary>
	[DebuggerDisplay("{AssemblyName}")]
	public class ServiceAssemblyEntry
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets the name of the assembly.
		/// </summary>
		/// <value>The name of the assembly.</value>
		public string AssemblyName { get; set; }

		/// <summary>
		/// Gets the class entries.
		/// </summary>
		/// <value>The class entries.</value>
		public List<ServiceClassEntry> ClassEntries { get; } = new List<ServiceClassEntry>();

		#endregion
	}
}
