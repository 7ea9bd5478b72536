/*
 * Describes one expected cell in a table schema: its zero-based column, the inner text it should
 * contain and how that text is compared, the allowed row and column span ranges, and whether the
 * cell may be absent. Subclasses only supply Clone, which builds an instance of their own type and
 * calls PopulateClone to copy every field, so a clone keeps the original's Id. ToJavascript writes
 * the same data as a JSON object whose "type" depends on the runtime subclass. The matcher reads
 * Column, Optional, ExpectedText and the three settings objects when it tests a real table row.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using RaltaRix.Adapters.Web.Controls;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Web
{
	public abstract class TableSchemaCell : INameableTableSchemaPart, ICloneable
	{
		#region member variables
		/// <summary>
		/// Every new cell starts with a fresh Id; PopulateClone overwrites the clone's Id, so a
		/// clone and its source share one.
		/// </summary>
		private Guid mId = Guid.NewGuid();
        private Guid mParentSchemaPartId;
        /// <summary>
        /// Zero-based column index; ColumnNumber shows the same value one-based.
        /// </summary>
        private int mColumn;
        private string mName;
        private string mExpectedText;
        /// <summary>
        /// New span settings are enabled with minimum and maximum 0, and the matcher checks a range
        /// only when both limits are above zero, so a fresh cell has no span check.
        /// </summary>
        private TableSchemaCellSpanMatchSettings mColSpan = new TableSchemaCellSpanMatchSettings();
        private TableSchemaCellSpanMatchSettings mRowSpan = new TableSchemaCellSpanMatchSettings();
        private TableSchemaTextMatchSettings mTextMatchSettings = new TableSchemaTextMatchSettings();
        private bool mOptional;
        /// <summary>
        /// Left out of binary serialization; PopulateClone hands the same reference to clones.
        /// </summary>
        [NonSerialized]    
        private TableCell mControl;
		#endregion		

		#region properties
		/// <summary>
		/// Each subclass creates an instance of its own type and passes it to PopulateClone, so the
		/// clone keeps the runtime type that ToJavascript and the matcher test.
		/// </summary>
		public abstract object Clone();
		
		[Browsable(false)]
		public int Column
		{
			[DebuggerStepThrough]
			get
			{
				return mColumn;
			}
			[DebuggerStepThrough]
			set
			{
				mColumn = value;	
			}
		}

        [DisplayName("Column")]
        [Description("Column that this cell belongs to.")]
        [Browsable(true)]
        public int ColumnNumber
        {
            get
            {
                // Example: Column 0 is shown as column 1.
                return mColumn + 1;
            }
        }

		[DisplayName("(Name)")]
		[Description("Name of this cell.")]
		public string Name
		{
			[DebuggerStepThrough]
			get
			{
				return mName;
			}
			[DebuggerStepThrough]
			set
			{
				mName = value;
			}
		}
		
		[Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
		public TableCell Control
		{
			[DebuggerStepThrough]
			get
			{
				return mControl;
			}
			[DebuggerStepThrough]
			set
			{
				mControl = value;
			}
		}
		
		[DisplayName("Expected Text")]
		[Description("Inner text that is expected in this cell.")]
		public string ExpectedText
		{
			[DebuggerStepThrough]
			get
			{
				return mExpectedText;
			}
			[DebuggerStepThrough]
			set
			{
				mExpectedText = value;
			}
		}
		
		[ReadOnly(false)]
		[DisplayName("Match Settings")]
		[Description("Settings used when matching expected text against actual text in table cells.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public TableSchemaTextMatchSettings TextMatchSettings
		{
			[DebuggerStepThrough]
			get
			{
				return mTextMatchSettings;
			}
			[DebuggerStepThrough]
			set
			{
				mTextMatchSettings = value;
			}
		}
		
		[ReadOnly(false)]
		[DisplayName("Expected ColSpan")]
		[Description("Expected number of columns this cell should span.")]
		public TableSchemaCellSpanMatchSettings ColSpan
		{
			[DebuggerStepThrough]
			get
			{
				return mColSpan;
			}
			[DebuggerStepThrough]
			set
			{
				mColSpan = value;
			}
		}

		[ReadOnly(false)]
		[DisplayName("Expected RowSpan")]
		[Description("Expected number of rows this cell should span.")]
		public TableSchemaCellSpanMatchSettings RowSpan
		{
			[DebuggerStepThrough]
			get
			{
				return mRowSpan;
			}
			[DebuggerStepThrough]
			set
			{
				mRowSpan = value;
			}
		}
		
		/// <summary>
		/// Written into the JSON from ToJavascript; clones carry the same value, so it does not
		/// tell copies apart.
		/// </summary>
		[Browsable(false)]
		public Guid Id
		{
			[DebuggerStepThrough]
			get
			{
				return mId;
			}
			[DebuggerStepThrough]
			set
			{
				mId = value;
			}
		}
		[Browsable(false)]
		public Guid ParentSchemaPartId
		{
			[DebuggerStepThrough]
			get
			{
				return mParentSchemaPartId;
			}
			[DebuggerStepThrough]
			set
			{
				mParentSchemaPartId = value;
			}
		}
		#endregion
		
		#region public methods
		public string ToJavascript()
		{
			// Doubled braces are literal JSON braces for string.Format. Id and expected text are
			// quoted; the other slots take raw JSON values.
			const string CELL_SCHEMA_FORMAT =
				"{{\"type\":\"{0}\",\"id\":\"{1}\",\"column\":{2},\"expectedText\":\"{3}\",\"optional\":{4},\"colSpan\":{5},\"rowSpan\":{6},\"textMatchSettings\":{7}}}";

            // The is-test is also true for TableSchemaDataHeadCell, so head cells are written as
            // "dataCell". Optional is lower-cased to give JSON true or false.
            return string.Format(CELL_SCHEMA_FORMAT, this is TableSchemaDataCell ? "dataCell" : "matchCell", Id, Column,
				JavascriptHelper.Escape(ExpectedText), Optional.ToString().ToLower(), ColSpan.ToJavascript(), RowSpan.ToJavascript(),
				TextMatchSettings.ToJavascript());
		}

        /// <summary>
        /// When true, the matcher accepts a row with no cell starting at Column, or a row too short
        /// to reach it.
        /// </summary>
        [Description("Specifies whether a table cell must exist in the column for this cell.")]
        [DefaultValue(false)]
		public bool Optional
		{
			[DebuggerStepThrough]
			get
			{
				return mOptional;
			}
			[DebuggerStepThrough]
			set
			{
				mOptional = value;
			}
		}

		[DebuggerStepThrough]
		public override string ToString()
		{
			return "Cell Schema: " + mName + " : " + mId.ToString();
		}
		#endregion 
		
		#region protected methods
		/// <summary>
		/// Copies all state into a clone that is already constructed. Scalars, strings and the
		/// Control reference are shared. The span settings get new objects from MemberwiseClone.
		/// The text settings are replaced by the result of their own Clone.
		/// </summary>
		protected void PopulateClone(TableSchemaCell clone)
		{
			clone.mId = mId;
			clone.mParentSchemaPartId = mParentSchemaPartId;
			clone.mControl = mControl;
			clone.mColumn = mColumn;
			clone.mName = mName;
			clone.mExpectedText = mExpectedText;
			clone.mColSpan = (TableSchemaCellSpanMatchSettings) mColSpan.Clone();
			clone.mRowSpan = (TableSchemaCellSpanMatchSettings) mRowSpan.Clone();
			clone.mTextMatchSettings = (TableSchemaTextMatchSettings) mTextMatchSettings.Clone();
			clone.mOptional = mOptional;
		}
		#endregion
	}
}
