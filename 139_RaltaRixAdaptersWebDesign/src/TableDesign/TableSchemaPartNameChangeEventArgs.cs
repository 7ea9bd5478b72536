/*
 * Event data for renaming a schema part: it adds the proposed new name and a Cancel flag to the
 * base part. The flag starts false, handlers may set it, and the raiser can read it back after the
 * event returns.
 */
namespace RaltaRix.Adapters.Web.Design.TableDesign;

public class TableSchemaPartNameChangeEventArgs : TableSchemaPartActionEventArgs
{
    #region DataMembers

    private string mNewName;
    
    /// <summary>
    /// The public field and the Cancel property share this value, so a write through either one is
    /// seen through both.
    /// </summary>
    public bool mCancel;
    #endregion

    #region Constructors

    public TableSchemaPartNameChangeEventArgs(ITableSchemaPart schemaPart, string newName) : base(schemaPart)
    {
        mCancel = false;
        mNewName = newName;
    }
    #endregion

    #region Public Accessors

    public string NewName
    {
        get { return mNewName; }

        set { mNewName = value; }

    }

    public bool Cancel
    {
        get { return mCancel; }
        set { mCancel = value; }
    }

    #endregion
}
