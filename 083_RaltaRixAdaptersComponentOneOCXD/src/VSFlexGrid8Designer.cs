/*
 * Window designer that overrides GetControlType to name DataGrid, not Grid, as its default control
 * type.
 */
using System;
using RaltaRix.Adapters.Windows.Design;


namespace RaltaRix.Adapters.ComponentOneOCX.Design;

public class VSFlexGrid8Designer : WindowDesigner
{
    #region Members

    #endregion


    /// <summary>
    /// Returns the default type of control this designer is for
    /// </summary>
    public override Type GetControlType()
    {
        // Fully qualified because RaltaRix.Adapters.DataGrid is not imported here, so the plain
        // DataGrid name would not resolve.
        return typeof(RaltaRix.Adapters.DataGrid.DataGrid);
    }
}
