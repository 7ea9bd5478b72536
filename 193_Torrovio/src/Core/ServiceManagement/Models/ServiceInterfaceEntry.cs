/*
 * Records one interface that a service class offers: where the interface type lives, which
 * container kinds register it, and whether its instance is promoted from another container.
 */
using Torrovio.RaltaRix;

namespace Torrovio.Core.ServiceManagement.Models
{
	/// <summary>
	/// Service attribute information.
	/// </summary>
	public class ServiceInterfaceEntry
	{
		#region Public Properties

		/// <summary>
		/// Assembly name.
		/// </summary>
		/// <value>The name of the assembly.</value>
		public string AssemblyName { get; set; }

		/// <summary>
		/// Type name.
		/// </summary>
		/// <value>The name of the type.</value>
		public string TypeName { get; set; }

		/// <summary>
		/// Contains information about all containers the service should be loaded by
		/// </summary>
		/// <value>The supported containers.</value>
		public SupportedContainers SupportedContainers { get; set; }
		/// <summary>
		/// Keeps the enum's default unless the attribute sets it; ContainerLoader.PromoteServices
		/// acts only on Promote.
		/// </summary>
		public ServicePromotionMode PromotionMode { get; set; }
		#endregion
	}
}
