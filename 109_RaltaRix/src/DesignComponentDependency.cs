/*
 * Records a dependency on a component identity, with a flag for whether it is used, and rejects a
 * null or empty identity at construction.
 */
using System;
using RaltaRix.Design;

namespace RaltaRix
{
	[global::System.Diagnostics.DebuggerDisplay("Id = {Id,nq}, Project Id = {ProjectId,nq}")]
    public class DesignComponentDependency
	{
		/// <summary>
		/// Dependencies built without a flag count as used.
		/// </summary>
		public DesignComponentDependency(ComponentIdentity id) : this(id, true) { }

		public DesignComponentDependency(ComponentIdentity id, bool isUsed)
		{
			if (ComponentIdentity.IsNullOrEmpty(id)) { throw new ArgumentNullException("id"); }

			Id = id;
			IsUsed = isUsed;
		}

		public DesignComponentDependency(string id) : this(id, true) { }

		public DesignComponentDependency(string id, bool isUsed)
		{
			if (string.IsNullOrEmpty(id)) { throw new ArgumentNullException("id"); }

			Id = new ComponentIdentity(id);
			IsUsed = isUsed;
		}

		public ComponentIdentity? ProjectId
		{
			// Id has a public setter and can be set to null later, so this returns null then.
			get => Id?.ProjectId;
		}

		public ComponentIdentity? Id { get; set; }

		public bool IsUsed { get; set; }
	}
}
