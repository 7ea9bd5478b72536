/*
 * Produces a new component instance from a ComponentIdentity.
 */
using System.ComponentModel;
using RaltaRix.Design;

namespace RaltaRix.Services
{
	public interface ICloningService
	{
		IComponent CloneInstance(ComponentIdentity instanceUniqueId);
	}
}
