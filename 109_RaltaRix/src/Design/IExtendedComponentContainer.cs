/*
 * Lets assemblies that cannot reference the assembly holding IDesignComponentContainer still reach
 * a container's components through a single property.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace RaltaRix.Design
{
    #region IExtendedComponentContainer

	/// <summary>
	/// Identical to IDesignComponentContainer but declared here because in some assemblies,
	/// such as the RaltaRix.Flow and RaltaRix.Publish assemblies, we can't reference RaltaRix.Windows.Controls
	/// assembly, where IDesignComponentContainer resides, due to the circular reference.  Since the Flow and the Publish
	/// code actually execute in the context of the RaltaRix.Windows.Controls assembly, they can safely cast to
	/// IDesignComponentContainer when calling Branding.SystemComponentContainer properties in these assemblies.
	/// </summary>
	public interface IExtendedComponentContainer
	{
		/// <summary>
		/// Only a getter is declared, but ICollection&lt;IComponent&gt; exposes Add and Remove.
		/// Whether callers can change the set therefore depends on the collection the implementer
		/// returns.
		/// </summary>
		ICollection<IComponent> Components
		{ get; }
	}

    #endregion
}
