using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.Core.ServiceManagement.Models
{
	/// <summary>
	/// Service class entry.
	/// </summary>
	[DebuggerDisplay("{TypeName}")]
	public class ServiceClassEntry
	{
		#region Public Properties

		/// <summary>
		/// Gets or sets the name of the type.
		/// </summary>
		/// <value>The name of the type.</value>
		public string TypeName { get; set; }

		/// <summary>
		/// Gets the singleton entries.
		/// </summary>
		/// <value>The singleton entries.</value>
		public List<ServiceInterfaceEntry> SingletonEntries { get; } = new List<ServiceInterfaceEntry>();

		/// <summary>
		/// Gets the transient entries.
		/// </summary>
		/// <value>The transient entries.</value>
		public List<ServiceInterfaceEntry> TransientEntries { get; } = new List<ServiceInterfaceEntry>();

		#endregion
	}
}
