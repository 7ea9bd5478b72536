/*
 * Contract for an extender initialized with the adapter it extends.
 */
namespace RaltaRix.Adapters
{
	public interface IAdapterExtender
	{
		void Initialize(IAdapter adapter);
	}
}
