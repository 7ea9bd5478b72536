/*
 * Selection event data for a schema part, with a Cancel flag whose starting value the raiser
 * picks.
 */
namespace RaltaRix.Adapters.Web.Design.TableDesign;

public class TableSchemaPartSelectedEventArgs : TableSchemaPartActionEventArgs
{
    #region DataMembers
    private bool mCancel;
    #endregion

    #region Constructors

    public TableSchemaPartSelectedEventArgs(ITableSchemaPart schemaPart, bool cancel) : base(schemaPart)
    {
        // Unlike the name-change args, Cancel here comes from the caller instead of being fixed at
        // false.
        mCancel = cancel;
    }
    #endregion

    #region Public Accessors

    public bool Cancel
    {
        get { return mCancel; }

        set { mCancel = value; }

    }

    #endregion
}
