/*
 * Tells whether interrogation is possible now and gives the reason through an out string.
 */
namespace RaltaRix.Adapters
{
	public interface IInterrogationAvailability
	{
        bool CanInterrogate(out string reason);
	}
}
