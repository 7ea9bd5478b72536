/*
 * Contract for an extender initialized with the control it extends.
 */
namespace RaltaRix.Adapters
{
	public interface IControlExtender
	{
		void Initialize(IControl control);
	}
}
