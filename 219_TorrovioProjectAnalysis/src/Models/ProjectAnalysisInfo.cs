using System.Collections.Generic;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Models
{
	/// <summary>
	/// Project analysis info.
	/// </summary>
	public class ProjectAnalysisInfo
	{
		/// <summary>
		/// Gets the component identities that are contained in the global container.
		/// </summary>
		/// <value>The global container component ids.</value>
		public ICollection<ComponentIdentity> GlobalContainerCompIds { get; } = new HashSet<ComponentIdentity>();

		/// <summary>
		/// Gets the non-local <see cref="ComponentIdentity">component ids</see> of rules that have matching instances.
		/// This is populated by the <see cref="Analyzers.InstanceAnalyzer"/>.
		/// </summary>
		/// <value>The non local comp identifiers.</value>
		public ICollection<ComponentIdentity> NonLocalCompIds { get; } = new HashSet<ComponentIdentity>();

		/// <summary>
		/// Gets the Automation ids of this whose folder structure is represented by this Automation's name that are candidates for moving into the newly created folder structure.
		/// </summary>
		/// <value>The hosted ids.</value>
		public ICollection<ComponentIdentity> HostedIds { get; } = new HashSet<ComponentIdentity>();

		/// <summary>
		/// Gets the automation models that represent all the automations in the solution.
		/// </summary>
		/// <value>The automation models.</value>
		public ICollection<AutomationModel> AutomationModels { get; } = new List<AutomationModel>();
	}
}
