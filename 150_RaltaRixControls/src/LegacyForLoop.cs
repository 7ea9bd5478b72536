/*
 * Gives ForLoop a break port input of the shape (object, ExecutionEventArgs). It adds a Break
 * overload with that shape, which ignores its arguments and calls the parameterless Break.
 */
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{

    /// <summary>
    /// Legacy implementation of the ForLoop
    /// </summary>
    public class LegacyForLoop : ForLoop
    {

        /// <summary>
        /// Breaks out of a loop.
        /// </summary>
        [MemberVisibility(MemberVisibilityLevel.Internal)]
        public void Break(object sender, ExecutionEventArgs e)
        {
            Break();
        }

        [MemberVisibility(MemberVisibilityLevel.Internal)]
        protected override MethodInfo GetBreakPortInputInfo()
        {
            // Naming the exact parameter types selects this overload rather than the parameterless
            // Break.
            return typeof(LegacyForLoop).GetMethod("Break", new[] { typeof(object), typeof(ExecutionEventArgs) });
        }
    }
}
