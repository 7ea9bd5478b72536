using System.Diagnostics.CodeAnalysis;
using RaltaRix.Design;

namespace Torrovio.Testing.Design
{
    /// <summary>
    /// Root component designer for displaying the Testing Explorer control.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class TestExplorerDesigner : RootComponentDesigner
    {
        /// <summary>
        /// Overridden to return <c>null</c>.
        /// </summary>
        protected override object GetView()
        {
            // A null view means this root designer supplies no view of its own.
            return null; // no view to load
        }
    }
}
