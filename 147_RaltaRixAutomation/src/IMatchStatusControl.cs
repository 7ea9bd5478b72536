/*
 * Reports an adapter's match count, whether it matched, and whether the adapter is running.
 */
namespace RaltaRix.Automation
{
	public interface IMatchStatusControl
	{
		int NumberOfMatches { get; }
		bool IsAdapterRunning { get; }
		bool IsMatched { get; }
	}

}
