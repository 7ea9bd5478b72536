/*
 * Subclasses WindowDesigner, overriding only GetControlType to return the Grid type; all other
 * behavior is inherited from WindowDesigner.
 */
namespace RaltaRix.Adapters.Clarify.Design
{
    using RaltaRix.Adapters.Controls;
    using RaltaRix.Adapters.Windows.Design;
    using System;

    public class ClarifyGridDesigner : WindowDesigner
    {
        public override Type GetControlType()
																																																																                {
            return typeof(Grid);
        }
    }
}
