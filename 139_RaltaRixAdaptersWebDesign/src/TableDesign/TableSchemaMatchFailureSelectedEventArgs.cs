/*
 * Carries the TableSchemaMatchFailure a handler receives when a match failure is selected; the
 * constructor stores it, and the property reads or replaces that same field.
 */
using System;

using RaltaRix;


namespace RaltaRix.Adapters.Web.Design.TableDesign;

public class TableSchemaMatchFailureSelectedEventArgs :EventArgs
{
    #region Data Members

    private TableSchemaMatchFailure mTableSchemaMatchFailure;

    #endregion

    #region Constructors
    public TableSchemaMatchFailureSelectedEventArgs (TableSchemaMatchFailure tableSchemaMatchFailure)
    {
        // The failure is stored as given, with no null check, so a null failure reaches handlers
        // unchanged.
        mTableSchemaMatchFailure = tableSchemaMatchFailure;

    }
    #endregion

    #region Public Properties/Indexers

    /// <summary>
	/// Gets/Sets <see cref="mTableSchemaMatchFailure"/>
	/// </summary>
	public TableSchemaMatchFailure TableSchemaMatchFailure
	{
		get { return mTableSchemaMatchFailure; }
		set { mTableSchemaMatchFailure = value; }
	}
    #endregion
}
