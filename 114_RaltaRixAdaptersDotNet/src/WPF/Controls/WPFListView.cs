using System;
using RaltaRix.Adapters.Controls;
using RaltaRix.Adapters.DotNet.WPF.Targets;
using RaltaRix.Diagnostics;
using System.ComponentModel;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.DotNet.WPF.Controls
{
    /// <summary>
    /// Represents a <see cref="System.Windows.Controls.ListView"/>.
    /// </summary>
    public class WPFListView : ListView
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
        /// Gets the <see cref="IFrameworkElementTarget"/> target.
        /// </summary>
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IFrameworkElementTarget FrameworkElementTarget
        {
            get
            {
                return this.Target as IFrameworkElementTarget;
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
        /// <summary>
        /// Click a ContextMenuItem by its Index. Show the ContextMenu before clicking an item
        /// </summary>
        /// <param name="index">The index of the ContextMenuItem.</param>
        [MemberVisibility( MemberVisibilityLevel.Targeted )]
        [Description("Click a ContextMenuItem by its Index. Show the ContextMenu before clicking an item")]
        public bool ClickContextMenuItem( int index )
        {
            return VerifyFrameworkElementTarget().ClickContextMenuItem( index );
        }
        /// <summary>
        /// Click a ContextMenuItem by its Text. Show the ContextMenu before clicking an item
        /// </summary>
        /// <param name="text">The text of the ContextMenuItem.</param>
        [MemberVisibility( MemberVisibilityLevel.Targeted )]
        [Description( "Click a ContextMenuItem by its Text. Show the ContextMenu before clicking an item" )]
        public bool ClickContextMenuItem( String text )
        {
            return VerifyFrameworkElementTarget().ClickContextMenuItem( text );
        }
        /// <summary>
        /// Verifies that there is a WPF <see cref="IFrameworkElementTarget"/>.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IFrameworkElementTarget VerifyFrameworkElementTarget()
        {
            return this.VerifyTarget() as IFrameworkElementTarget;
        }
    } // class

}
