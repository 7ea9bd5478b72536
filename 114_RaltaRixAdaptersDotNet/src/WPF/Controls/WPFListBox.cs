using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Windows.Automation;

using Torrovio.Remoting;
using RaltaRix;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.DotNet.WPF.Targets;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Diagnostics;
using RaltaRix.TypeManagement;


namespace RaltaRix.Adapters.DotNet.WPF.Controls
{
    ///<summary>
    /// Represents a <see cref="System.Windows.Controls.ListBox"/>.
    ///</summary>
    public class WPFListBox : RaltaRix.Adapters.Controls.ListBox
    {
        /// <summary> 
        /// Gets the <see cref="IItemsControlTarget"/> target.
        /// </summary>
        /// <remarks>
        /// Useful for holding data structures that are tied to
        /// a ListItem for use when querying the state of an item.
        /// </remarks>
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IItemsControlTarget ItemsControlTarget
        {
            get
            {
                return this.Target as IItemsControlTarget;
            }
        }

        /// <summary>
        /// Gets the item contents by column for a given item at index in a WPF <see cref="IItemsControlTarget"/>.
        /// </summary>
        /// <param name="index">The index of the item for which to get content.</param>
        /// <returns>An array of strings of text by column.</returns>
        [MemberVisibility( MemberVisibilityLevel.User )]
        public virtual string[] GetItemContent( int index )
        {
            IItemsControlTarget target = VerifyItemsControlTarget();
            return target.GetItemContent( index );
        }

        /// <summary>
        /// Verifies that there is a WPF <see cref="IItemsControlTarget"/>.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IItemsControlTarget VerifyItemsControlTarget()
        {
            return this.VerifyTarget() as IItemsControlTarget;
        }

        /// <see cref="RaltaRix.Adapters.Controls.ListBox.OnDeserializationComplete(object)"/>
        public override void OnDeserializationComplete( object sender )
        {
            base.OnDeserializationComplete( sender );
        }
    } // class

} // namespace
