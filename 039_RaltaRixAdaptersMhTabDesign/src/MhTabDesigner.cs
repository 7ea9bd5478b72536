/*
 * Reports TabStrip as the control type for this designer; all other designer behaviour is
 * inherited from WindowDesigner.
 */
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.Windows.Design;
using System;

namespace RaltaRix.Adapters.MhTab.Design
{
    public class MhTabDesigner : WindowDesigner
    {
        #region Methods (1)

        // Public Methods (1) 

        public override Type GetControlType()
        {
            return typeof(TabStrip);
        }

        #endregion Methods
    }
}
