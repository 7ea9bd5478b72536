/*
 * Event data for a change to whether a TableSchemaSection is optional. It pairs the section with
 * the new flag value, and handlers can read or replace both.
 */
using System;

namespace RaltaRix.Adapters.Web.Design.TableDesign;

public class TableSchemaSectionOptionalChangeEventArgs : EventArgs
{
    #region Data Members
    bool mOptional;
    TableSchemaSection mSectionSchema;
    #endregion

    #region Constructors

    public TableSchemaSectionOptionalChangeEventArgs(TableSchemaSection sectionSchema, bool optional)
    {
        mSectionSchema = sectionSchema;
        // The optional value is stored as passed; nothing here compares it with the section's
        // current state.
        mOptional = optional;
    }
    #endregion

    #region Public Accessors

    public TableSchemaSection SectionSchema
    {
        get { return mSectionSchema; }

        set { mSectionSchema = value; }

    }

    public bool Optional
    {
        get { return mOptional; }

        set { mOptional = value; }

    }

    #endregion
}
