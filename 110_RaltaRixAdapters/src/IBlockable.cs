/*
 * Exposes a read-only flag telling whether the implementer is blocked.
 */
namespace RaltaRix.Adapters
{
	public interface IBlockable
	{
		bool IsBlocked { get; }
		
	}
}
