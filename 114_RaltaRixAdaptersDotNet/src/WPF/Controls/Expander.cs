using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Diagnostics;
using System.ComponentModel;
using System.Windows.Automation;
using RaltaRix.TypeManagement;


namespace RaltaRix.Adapters.DotNet.WPF.Controls
{
    /// <summary>
    /// Represents a WPF Expander.
    /// </summary>
    public class Expander : Control
    {
        /// <summary>
        /// Gets the expander target.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Browsable( false )]
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IExpanderTarget ExpanderTarget
        {
            get
            {
                return (this.Target as IExpanderTarget);
            }
        }

        /// <summary>
        /// Gets or sets if the WPF ExpanderTarget is expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if expanded; otherwise, <c>false</c>.
        /// </value>
        [Browsable( false )]
        [Category( "Behavior" )]
        [MemberVisibility( MemberVisibilityLevel.Targeted )]
        [Description( "" )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public virtual bool Expanded
        {
            get
            {
                IExpanderTarget target = VerifyExpanderTarget();
                return target.Expanded;
            }
            set
            {
                IExpanderTarget target = VerifyExpanderTarget();
                target.Expanded = value;
            }
        }

        /// <summary>
        /// Gets or sets if the WPF ExpanderTarget is not expanded.
        /// </summary>
        /// <value>
        ///   <c>true</c> if collapsed; otherwise, <c>false</c>.
        /// </value>
        [Browsable( false )]
        [Category( "Behavior" )]
        [MemberVisibility( MemberVisibilityLevel.Targeted )]
        [Description( "" )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        public virtual bool Collapsed
        {
            get
            {
                IExpanderTarget target = VerifyExpanderTarget();
                return target.Collapsed;
            }
            set
            {
                IExpanderTarget target = VerifyExpanderTarget();
                target.Collapsed = value;
            }
        }

        /// <summary>
        /// Verifies that there is a WPF ExpanderTarget that is supported.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IExpanderTarget VerifyExpanderTarget()
        {
            return this.VerifyTarget() as IExpanderTarget;
        }
    } //class

} // namespace
