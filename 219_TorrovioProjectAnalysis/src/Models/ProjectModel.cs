/*
 * Groups a project's components into one global container plus two dictionaries keyed by
 * ComponentIdentity, one for automations and one for every other design component. Each id maps to
 * at most one model per dictionary.
 */
using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.ProjectAnalysis.Models
{
	/// <summary>
	/// Project model.
	/// </summary>
	public class ProjectModel : BaseAnalysisModel
	{
		/// <summary>
		/// Gets or sets the global container design component model.
		/// </summary>
		/// <value>The global container.</value>
		public DesignComponentModel GlobalContainer
		{
			// Not set by this class, so it is null until assigned.
			get;
			set;
		}

		/// <summary>
		/// Gets the components that are not an automation.
		/// </summary>
		/// <value>The non automations.</value>
		public Dictionary<ComponentIdentity, DesignComponentModel> NonAutomations { get; } = new Dictionary<ComponentIdentity, DesignComponentModel>();

		/// <summary>
		/// Gets the automations in the project.
		/// </summary>
		/// <value>The automations.</value>
		public Dictionary<ComponentIdentity, AutomationModel> Automations { get; } = new Dictionary<ComponentIdentity, AutomationModel>();
	}
}
