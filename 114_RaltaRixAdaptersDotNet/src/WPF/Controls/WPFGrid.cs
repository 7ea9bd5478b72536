using System.ComponentModel;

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
    /// Represents a <see cref="System.Windows.Controls.DataGrid"/>.
    /// </summary>
    public class WPFGrid : Grid
    {
        /// <summary>
        /// Gets the <see cref="RaltaRix.Adapters.DotNet.WPF.Targets.IDataGridCellPresenterTarget"/> target.
        /// </summary>
        [Browsable( false )]
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Hidden )]
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IDataGridCellPresenterTarget DataGridCellPresenterTarget
        {
            get
            {
                return this.Target as IDataGridCellPresenterTarget;
            }
        }

        /// <summary>
        /// Gets the contents of a cell in a WPF Grid.
        /// </summary>
        /// <param name="row">The zero based row of the cell.</param>
        /// <param name="column">The zero based column of the cell.</param>
        /// <returns>An array of strings with the text of the cell.</returns>
        [MemberVisibility( MemberVisibilityLevel.User )]
        public virtual string[] GetCellContent( int row, int column )
        {
            IDataGridCellPresenterTarget target = VerifyDataGridCellPresenterTarget();
            return target.GetCellContent( row, column );
        }

        /// <summary>
        /// Verifies that there is a WPF <see cref="IDataGridCellPresenterTarget"/>.
        /// </summary>
        [MemberVisibility( MemberVisibilityLevel.Runtime )]
        public virtual IDataGridCellPresenterTarget VerifyDataGridCellPresenterTarget()
        {
            // Get the target.
            return this.VerifyTarget() as IDataGridCellPresenterTarget;
        }
    } // class

}
