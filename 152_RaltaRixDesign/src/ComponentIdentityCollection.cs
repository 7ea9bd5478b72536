using System;
using System.Collections.Generic;

namespace RaltaRix.Design
{
	/// <summary>
	/// A list of <see cref="ComponentIdentity"/>, such as the components a form leaves alone when
	/// it resets or the ids an automation filters out.
	/// </summary>
	[Serializable]
	public class ComponentIdentityCollection : List<ComponentIdentity>
	{
		public ComponentIdentityCollection()
		{
		}

		public ComponentIdentityCollection(IEnumerable<ComponentIdentity> ids) : base(ids)
		{
		}
	}
}
