/*
 * Base for design components, holding an identity, a checksum string and the ids of child
 * components, plus the RequestedPropertyValues from BaseAnalysisModel. AutomationModel extends it,
 * and ProjectModel stores instances of it.
 */
using System.Collections.Generic;
using RaltaRix.Design;

namespace Torrovio.ProjectAnalysis.Models
{
	/// <summary>
	/// Design component model.
	/// </summary>
	public class DesignComponentModel : BaseAnalysisModel
	{
		/// <summary>
		/// Gets or sets the identifier.
		/// </summary>
		/// <value>The identifier.</value>
		public ComponentIdentity Id
		{
			get;
			set;
		}

		/// <summary>
		/// Gets or sets the checksum.
		/// </summary>
		/// <value>The checksum.</value>
		public string Checksum
		{
			get;
			set;
		}

		/// <summary>
		/// Gets the component identities that are children of this <see cref="DesignComponentModel"/>.
		/// </summary>
		/// <value>The component ids.</value>
		public List<ComponentIdentity> ComponentIds { get; } = new List<ComponentIdentity>();
	}
}
