using System;
using System.ComponentModel.Design.Serialization;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.DotNet.WPF.Targets;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.DotNet.WPF.Controls
{
    /// <summary>
    /// Represents a WPF double UpDown control.
    /// </summary>
    public class WPFDoubleUpDown : UpDown
    {

        /// <summary>
        /// Gets the double value from the <see cref="IDoubleUpDownTarget"/>.
        /// </summary>
        /// <returns>The value from the <see cref="IDoubleUpDownTarget"/></returns>
        public System.Double GetValue()
        {
            // Get the underlying target.
            IDoubleUpDownTarget target = VerifyDoubleUpDownTarget();
        
            // Return the value from it.
            return target.ValueAsDouble;
        }

        /// <summary>
        /// Sets the value on the <see cref="IDoubleUpDownTarget"/>.
        /// </summary>
        /// <param name="value">The value to set on the <see cref="IDoubleUpDownTarget"/>.</param>
        public void SetValue( System.Double value )
        {
            // Get the underlying target.
            IDoubleUpDownTarget target = VerifyDoubleUpDownTarget();
            
            // Set the value on it.
            target.ValueAsDouble = value;
        }

        /// <summary>
        /// Verifies that there is a <see cref="IDoubleUpDownTarget"/>.
        /// </summary>
        /// <returns>A <see cref="IDoubleUpDownTarget"/></returns>
        [MemberVisibility(MemberVisibilityLevel.Runtime)]
        public virtual IDoubleUpDownTarget VerifyDoubleUpDownTarget()
        {
            return this.VerifyTarget() as IDoubleUpDownTarget;
        }

    } //class

}
