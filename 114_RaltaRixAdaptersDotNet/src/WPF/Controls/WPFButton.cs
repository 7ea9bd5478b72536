using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;

using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.DotNet.WPF.Targets;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;
namespace RaltaRix.Adapters.DotNet.WPF.Controls
{
    /// <summary>
    /// Represents a <see cref="System.Windows.Controls.Button"/>.
    /// </summary>
    public class WPFButton : RaltaRix.Adapters.Controls.Button
    {
        /// <summary>
        /// Gets the <see cref="IContentControlTarget"/> target.
        /// </summary>
        /// 
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IContentControlTarget ContentControlTarget
        {
            get
            {
                return this.Target as IContentControlTarget;
            }
        }

        /// <summary>
        /// Gets the content as a enumeration of strings.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [Browsable( false )]
        [Category( "WPF" )]
        [MemberVisibility( MemberVisibilityLevel.Targeted )]
        [Description( "Gets content of the WPF control." )]
        public String[] Content
        {
            get
            {
                IContentControlTarget target = VerifyContentControlTarget();
                return target.Content;
            }
        }

        /// <summary>
        /// Verifies that there is a WPF <see cref="IContentControlTarget"/>.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IContentControlTarget VerifyContentControlTarget()
        {
            return this.VerifyTarget() as IContentControlTarget;
        }
    } // class

} // namespace
