/*
 * Declares a list box designer that reports JWListBoxControl as the control type it applies to,
 * inheriting all other behaviour from the Windows ListBoxDesigner.
 */
using System;
using RaltaRix.Adapters.JWalk.Controls;
using RaltaRix.Adapters.Windows.Design;

namespace RaltaRix.Adapters.JWalk.Design
{
    public class JWListBoxDesigner : RaltaRix.Adapters.Windows.Design.ListBoxDesigner
    {
        #region IDesigner Members

        /// <summary>
        /// Gets the Generic HDiscoverableObject Type this instance
        /// applies to.
        /// </summary>
        /// <returns>
        /// A <see cref="System.Type"/>.
        /// </returns>
        public override Type GetControlType()
        {
            // This override is the designer's only change from the base ListBoxDesigner.
            return typeof(JWListBoxControl);
        }
        #endregion
    }
}
