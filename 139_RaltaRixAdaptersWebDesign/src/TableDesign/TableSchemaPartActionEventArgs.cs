/*
 * Base event data that holds one ITableSchemaPart for actions on a schema part; the name-change
 * and selection event args derive from it.
 */
using System;
using System.Diagnostics;

namespace RaltaRix.Adapters.Web.Design.TableDesign;

public class TableSchemaPartActionEventArgs : EventArgs
{
    #region DataMembers

    private ITableSchemaPart mSchemaPart;

    #endregion

    #region Constructors

    public TableSchemaPartActionEventArgs(ITableSchemaPart schemaPart)
    {
        // Assigned through the property, so one field backs both the constructor value and later
        // writes.
        SchemaPart = schemaPart;
    }
    #endregion

    #region Public Accessors

    public ITableSchemaPart SchemaPart
    {
        [DebuggerStepThrough]
        get { return mSchemaPart; }

        [DebuggerStepThrough]
        set { mSchemaPart = value; }

    }

    #endregion
}
