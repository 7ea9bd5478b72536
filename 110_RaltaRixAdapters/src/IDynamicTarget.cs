/*
 * A target that handles dynamic methods, properties and events and sets up its members from a
 * given control.
 */
using RaltaRix.Design;
using RaltaRix.DynamicMembers;

namespace RaltaRix.Adapters
{
	public interface IDynamicTarget : IDynamicMethodHandler, IDynamicPropertyHandler, IDynamicEventHandler
	{
		void InitializeDynamicMembers(IControl control);
	}
}
