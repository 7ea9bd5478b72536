/*
 * Overrides GetControlType to tell the WindowDesigner base that the control it handles is the
 * adapters' Grid control.
 */
using RaltaRix.Adapters.Windows.Design;
using System;

namespace RaltaRix.Adapters.FarpointGrid.Design
{
    public class FarpointGridDesigner : WindowDesigner
    {
        #region Methods (2)

        // Public Methods (1)

        public override Type GetControlType()
        {
            // The global:: prefix resolves Grid from the root namespace, so names in the enclosing
            // RaltaRix.Adapters namespaces cannot shadow it.
            return typeof(global::RaltaRix.Adapters.Controls.Grid);
        }

        #endregion Methods
    }
}
