/*
 * Exit point block whose completion is bound to the exit point's public DoWork method rather than
 * to an event.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    #region Using Directives

	using RaltaRix.Utils;
	using RaltaRix.Automation.Attributes;
	using Reflection = System.Reflection;

	using RaltaRix.DynamicMembers;

	#endregion

	/// <summary>
	/// Represents an exit point block whose execution is bound to the exit point's DoWork method.
	/// </summary>
	public class MultiExitPointBlock : ExitPointBlock
	{
		/// <summary>
		/// Returns the member info that indicates that Run execution has been completed.
		/// </summary>
		/// <returns></returns>
		protected override System.Reflection.MemberInfo GetExecutionMember()
		{
			// GetMethod returns null if ExitPoint has no public instance DoWork and throws
			// AmbiguousMatchException if several overloads share that name.
			return typeof(ExitPoint).GetMethod("DoWork", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
		}
	}
}
