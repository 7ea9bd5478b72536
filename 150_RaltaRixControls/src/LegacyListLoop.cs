/*
 * Replaces ListLoop's break-port lookup, which returns null, so that CreateDataFittings wires the
 * Break fitting to a Break(object, ExecutionEventArgs) method. That method ignores both arguments
 * and sets the break flag through Break().
 */
using System.Reflection;
using RaltaRix.Automation;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{
    /// <summary>
    /// Legacy implementation of the ListLoop since the method of the port
    /// is now MethodInfo with object, ExecutionEventArgs signature.
    /// </summary>
    public class LegacyListLoop: ListLoop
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
            // The exact parameter types pick this overload over the parameterless Break; GetMethod
            // would return null if no method had that signature.
            return typeof(LegacyListLoop).GetMethod("Break", new[] { typeof(object), typeof(ExecutionEventArgs) });
        }
    }
}
