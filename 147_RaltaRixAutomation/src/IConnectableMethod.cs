/*
 * Connectable host for a method, optionally a LINQ method with its LinqMethodInfo.
 */
using Torrovio.RaltaRix;

namespace RaltaRix.Automation
{
	public interface IConnectableMethod : IConnectableHost
	{
		LinqMethodInfo LinqMethodInfo { get; set; }
		bool IsLinqMethod { get; }
	}

}
