/*
 * Describes a table found in a PDF relative to a prompt landmark, and turns it into a DataTable
 * through the connector. The settings (1-based TableNumber, spanning with an end text, distance
 * from bottom, start row offset, row splitting, fill mode) are passed unchanged to the connector's
 * GetTable. When advanced mode is on, the optional Columns array renames columns and filters cell
 * values. IsCreated and the Table getters depend on GetPromptPdfItem finding the prompt first, and
 * that prompt's page decides where the table is looked up. The copy constructor and CopyTo keep
 * the same field list and deep-copy each column, so a new setting must be added to both.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.Reflection;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Pdf.PdfConnector
{
    [DefaultConnectableMember( "Table", MemberTypes.Property )]
    public class TableLandmark : Landmark
    {
        #region Constructors

        public TableLandmark() : base()
        {
            // Columns starts as an empty array, not null, because the copy constructor, CopyTo and
            // GetTable all read Columns.Length without a null check.
            Columns = new TableColumn[ 0 ];
        }

        public TableLandmark( TableLandmark landmark ): base( landmark )
        { 
            CanSpan = landmark.CanSpan;
            DistanceFromBottom = landmark.DistanceFromBottom;
            UseAdvanced = landmark.UseAdvanced;
            TableNumber = landmark.TableNumber;
            TableFill = landmark.TableFill;
            StartRowOffset = landmark.StartRowOffset;
            SplitRows = landmark.SplitRows;
            EndText = landmark.EndText;
            // The columns are deep-copied through TableColumn's copy constructor, so editing the
            // copy's names or filters leaves the source landmark unchanged.
            Columns = new TableColumn[ landmark.Columns.Length ];
            for (int i = 0; i < landmark.Columns.Length; i++ )
            {
                Columns[ i ] = new TableColumn( landmark.Columns[ i ] );
            }
        }

        #endregion // Constructors

        #region Properties

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public string EndText
        {
            get;
            set;
        }

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public PdfConnector.TableFill TableFill
        {
            get;
            set;
        }

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public bool CanSpan
        {
            get;
            set;
        }

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public int DistanceFromBottom
        {
            get;
            set;
        }

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public bool UseAdvanced
        {
            get;
            set;
        }

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public TableColumn[] Columns
        {
            get;
            set;
        }

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public int TableNumber
        {
            get;
            set;
        }

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public int StartRowOffset
        {
            get;
            set;
        }

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public bool SplitRows
        {
            get;
            set;
        }

        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public override bool IsFixedValue
        {
            get
            {
                // Always true, so this landmark's value is always treated as fixed.
                return true;
            }
        }

        [Description( "True if this Landmark exists in the current Pdf." )]
        [Browsable(false)]
        [MemberVisibility( MemberVisibilityLevel.Private )]
        public override bool IsCreated
        {
            get
            {
                // Passes true, so a landmark whose document type was not detected counts as not
                // created.
                return this.GetIsCreated( true );
            }
        }

        [Description( "Table value for this landmark." )]
        [Browsable( false )]
        [MemberVisibility( MemberVisibilityLevel.Private )]
        public DataTable Table
        {
            get
            {
                if( !this.IsCreated )
                {
                    // Both table getters throw rather than return null when the landmark is not
                    // created, although GetTable itself can still return null if extraction fails.
                    throw new DocumentTypeValueNotCreatedException( this );
                }
                return this.GetTable( Connector, true );
            }
        }

        [Description( "Unfiltered table value for this landmark." )]
        [Browsable( false )]
        [MemberVisibility( MemberVisibilityLevel.Private )]
        public DataTable UnfilteredTable
        {
            get
            {
                if( !this.IsCreated )
                {
                    throw new DocumentTypeValueNotCreatedException( this );
                }
                // Passes filter = false, so column renames and value filters are skipped even in
                // advanced mode.
                return this.GetTable( Connector, false );
            }
        }

        #endregion // Properties

        #region Methods

        [MemberVisibility( MemberVisibilityLevel.Protected)]
        public void UpdateTableFixedPosition( PdfConnector connector )
        {
            // If PageNumber is 0 or past the last page, the page is reset to 1 and the search
            // rectangle is cleared.
            if( ( this.PageNumber == 0 ) || ( this.PageNumber > connector.Pages.Length ) )
            {
                this.PageNumber = 1;
                SearchX = 0;
                SearchY = 0;
                SearchWidth = 0;
                SearchHeight = 0;
                return;
            }
            PdfPage pdfPage = connector.Pages[ this.PageNumber - 1 ];
            // An out-of-range table number clears the search rectangle but keeps the page number.
            if( ( this.TableNumber <= 0 ) || ( this.TableNumber > pdfPage.TableCount ) )
            {
                SearchX = 0;
                SearchY = 0;
                SearchWidth = 0;
                SearchHeight = 0;
                return;
            }
            Position pos = pdfPage.GetTableBounds( this.TableNumber );
            float xVal;
            float yVal;
            this.GetValueStart( out xVal, out yVal );
            // The rectangle is stored relative to the value start and cut to whole units: with a
            // table left of 120 and xVal 100, SearchX is 20; with yVal 700 and a table top of 650,
            // SearchY is 50; a table spanning 120-400 across and 650-500 down gives a width of 280
            // and a height of 150.
            SearchX = (int)( pos.Left - xVal );
            SearchY = (int)( yVal - pos.Top );
            SearchWidth = (int)( pos.Right - pos.Left );
            SearchHeight = (int)( pos.Top - pos.Bottom );
        }
        
        [MemberVisibility( MemberVisibilityLevel.Protected)]
        public override void CopyTo( Landmark destination )
        {
            // Base fields are always copied; table settings are copied only when the destination
            // is also a TableLandmark, and are otherwise silently skipped.
            base.CopyTo( destination );
            TableLandmark tableValue = destination as TableLandmark;
            if( tableValue == null )
            {
                return;
            }
            
            tableValue.CanSpan = this.CanSpan;
            tableValue.DistanceFromBottom = this.DistanceFromBottom;
            tableValue.UseAdvanced = this.UseAdvanced;
            tableValue.TableNumber = this.TableNumber;
            tableValue.TableFill = this.TableFill;
            tableValue.StartRowOffset = this.StartRowOffset;
            tableValue.SplitRows = this.SplitRows;
            tableValue.EndText = this.EndText;
            tableValue.Columns = new TableColumn[ this.Columns.Length ];
            for (int i = 0; i < this.Columns.Length; i++ )
            {
                tableValue.Columns[ i ] = new TableColumn( this.Columns[ i ] );
            }
        }

        [MemberVisibility( MemberVisibilityLevel.Protected)]
        public DataTable GetTable( PdfConnector connector, bool filter )
        {
            // With no prompt item there is no anchor page, so the result is null instead of an
            // exception.
            IPdfItem pdfItem = this.GetPromptPdfItem( connector);
            if( pdfItem == null )
            {
                return null;
            }
            // The end text is honoured only for tables that can span pages, and it is always sent
            // as a one-element array.
            string EndTextVal;
            if (this.CanSpan)
            {
               EndTextVal = this.EndText;
            }
            else
            {
               EndTextVal = string.Empty;
            }
            DataTable table;
            // The search runs from the prompt's page to the last page with a zero-based table
            // index; a failed extraction returns null.
            if( !connector.GetTable( out table, this.TableFill, pdfItem.PageNumber, connector.Pages.Length, string.Empty, this.TableNumber - 1, this.CanSpan, this.DistanceFromBottom, this.StartRowOffset, this.SplitRows, new string[] { EndTextVal } ) )
            {
                return null;
            }
            // Renaming and filtering happen only when the caller asks for filtering and
            // UseAdvanced is on; otherwise the connector's table is returned as-is.
            if( !(filter && this.UseAdvanced) )
            {
                return table;
            }
            for( int column = 0; column < table.Columns.Count; column++)
            {
                // Only the first min(table column count, Columns.Length) columns are adjusted; any
                // extra table columns keep their names and raw values.
                if (column >= this.Columns.Length)
                {
                    break;
                }
                if (!string.IsNullOrEmpty(this.Columns[column].Name))
                {
                    // An empty configured name keeps the connector's column name; a name already
                    // used by another column makes the DataTable throw.
                    table.Columns[column].ColumnName = this.Columns[column].Name;
                }
                if( this.Columns[ column ].FilterOptions.IsFilteredValue )
                {
                    foreach( DataRow row in table.Rows )
                    {
                        // Each cell is filtered through its string form, and the filter's result
                        // replaces the cell in place.
                        row[ column ] = this.Columns[ column ].FilterOptions.GetFilteredValue( row[ column ].ToString() );
                    }
                }
            }
            return table;
        }

        [MemberVisibility( MemberVisibilityLevel.Protected )]
        public override bool GetIsCreated( bool documentTypeMatters )
        {
            // When documentTypeMatters is true, an undetected document type means not created,
            // even if the table exists.
            if( documentTypeMatters && !this.IsDetectedDocumentTypeValue )
            {
                return false;
            }
            IPdfItem promptPdfItem = this.GetPromptPdfItem( this.Connector );
            if( promptPdfItem == null )
            {
                return false;
            }
            // The table count is read on the prompt's page, converted from 1-based to the
            // zero-based Pages index, matching the page GetTable starts from.
            PdfPage pdfPage = this.Connector.Pages[ promptPdfItem.PageNumber - 1 ];
            if( ( this.TableNumber <= 0 ) || ( this.TableNumber > pdfPage.TableCount ) )
            {
                return false;
            }
            return true;
        }

        #endregion // Methods
    }

    /// <summary>
    /// Per-column settings used in advanced mode: an optional display name and the filter applied
    /// to each cell.
    /// </summary>
    [Serializable]
    public class TableColumn
    {
        public string Name
        {
            get;
            set;
        }

        public FilterOptions FilterOptions
        {
            get;
            set;
        }

        public TableColumn()
        {
            Name = string.Empty;
            // FilterOptions is never left null by either constructor, because GetTable reads
            // FilterOptions.IsFilteredValue without checking.
            FilterOptions = new FilterOptions();
        }

        public TableColumn( TableColumn column )
        {
            Name = column.Name;
            // The filter options are copied as well, so a copied column does not share its filter
            // with the original.
            FilterOptions = new FilterOptions( column.FilterOptions );
        }
    }
}
