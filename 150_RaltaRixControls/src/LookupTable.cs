using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing.Design;
using System.IO;
using System.Text;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Controls
{
	/// <summary>
	/// A table of values whose columns are its fields (<see cref="LookupFieldCollection"/>); rows are
	/// looked up by the key field.
	/// </summary>
	[ToolboxItemFilter("RaltaRix.Automation.Automator", ToolboxItemFilterType.Require)]
	public class LookupTable : Component, ITableProvider
	{
		/// <summary>
		/// The delimiter of the values of a delimited file.
		/// </summary>
		public enum Delimiters { comma, tab, semicolon, space, other }

		/// <summary>
		/// How the values of a delimited file are mapped to the columns: by position or by the names
		/// of the first line.
		/// </summary>
		public enum MappingMethod { colnumber, colname }

		private const string TABLE_NAME = "LookupTable";

		private readonly LookupFieldCollection mFields;
		private DataTable mTable;

		/// <summary>
		/// Occurs when the table of values is replaced.
		/// </summary>
		public event EventHandler<TorrovioTableReplacedEventArgs> TableReplaced;

		public LookupTable()
		{
			mFields = new LookupFieldCollection(this);
			mFields.FieldsChanged += new EventHandler(OnFieldsChanged);
		}

		public override ISite Site
		{
			get { return base.Site; }
			set
			{
				base.Site = value;
				if (value != null)
				{
					mFields.SetServiceProvider(value);
				}
			}
		}

		/// <summary>
		/// The fields (columns) of the table.
		/// </summary>
		[Description("The fields (columns) of the table.")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[Editor("RaltaRix.Controls.Design.LookupTableEditor", typeof(UITypeEditor))]
		public LookupFieldCollection Fields
		{
			get { return mFields; }
		}

		/// <summary>
		/// The key field: the field marked as key, else the first field.
		/// </summary>
		[Browsable(false)]
		public LookupField KeyField
		{
			get
			{
				foreach (LookupField lookupField in mFields)
				{
					if (lookupField.Key)
					{
						return lookupField;
					}
				}
				return mFields.Count > 0 ? mFields[0] : null;
			}
		}

		/// <summary>
		/// True when the key field numbers its rows itself.
		/// </summary>
		[Browsable(false)]
		public bool AutoIncrementEnabled
		{
			get
			{
				LookupField key = KeyField;
				return key != null && key.AutoIncrement;
			}
		}

		/// <summary>
		/// The number of columns of the table.
		/// </summary>
		[Browsable(false)]
		public int ColumnCount
		{
			get { return GetTable().Columns.Count; }
		}

		/// <summary>
		/// Provides the table schema of the lookup table.
		/// </summary>
		[ExtendedMetadata(true), Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.Private)]
		public string TableSchema
		{
			get
			{
				DataSet dataSet = new DataSet("LookupDataSet");
				dataSet.Tables.Add(GetTable().Clone());
				return dataSet.GetXmlSchema();
			}
		}

		/// <summary>
		/// Gets the table of values.
		/// </summary>
		[Description("Gets the table of values.")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public DataTable GetTable()
		{
			if (mTable == null)
			{
				mTable = CreateTable();
			}
			return mTable;
		}

		/// <summary>
		/// Replaces the table of values.
		/// </summary>
		/// <param name="table">The new table.</param>
		public void ReplaceTable(DataTable table)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}

			mTable = table;
			TableReplaced?.Invoke(this, new TorrovioTableReplacedEventArgs(table));
		}

		/// <summary>
		/// Replaces the rows of the table with the lines of a delimited file.
		/// </summary>
		/// <param name="filePath">The file.</param>
		/// <param name="delimiter">The delimiter of the values.</param>
		/// <param name="otherDelimiter">The delimiter when <paramref name="delimiter"/> is <see cref="Delimiters.other"/>.</param>
		/// <param name="mapping">How the values are mapped to the columns.</param>
		/// <param name="firstLineHasNames">True when the first line holds the column names.</param>
		/// <param name="errorMessage">Null, or why the file was not imported (the table is then left as it was).</param>
		public void ImportDelimitedFile(string filePath, Delimiters delimiter, string otherDelimiter, MappingMethod mapping, bool firstLineHasNames, out string errorMessage)
		{
			errorMessage = null;

			string separator;
			switch (delimiter)
			{
				case Delimiters.comma: separator = ","; break;
				case Delimiters.tab: separator = "\t"; break;
				case Delimiters.semicolon: separator = ";"; break;
				case Delimiters.space: separator = " "; break;
				default: separator = otherDelimiter; break;
			}
			if (string.IsNullOrEmpty(separator))
			{
				errorMessage = "No delimiter was given.";
				return;
			}
			if (mapping == MappingMethod.colname && !firstLineHasNames)
			{
				errorMessage = "Mapping by column name needs the column names in the first line.";
				return;
			}
			if (!File.Exists(filePath))
			{
				errorMessage = "File not found: " + filePath;
				return;
			}

			DataTable table = GetTable().Clone();
			string[] lines = File.ReadAllLines(filePath);
			int[] columnOfValue = null;

			try
			{
				for (int lineIndex = 0; lineIndex < lines.Length; lineIndex++)
				{
					if (lines[lineIndex].Length == 0)
					{
						continue;
					}

					List<string> values = SplitLine(lines[lineIndex], separator);
					if (columnOfValue == null)
					{
						columnOfValue = new int[values.Count];
						for (int i = 0; i < values.Count; i++)
						{
							columnOfValue[i] = mapping == MappingMethod.colname ? table.Columns.IndexOf(values[i]) : i;
							if (columnOfValue[i] < 0 || columnOfValue[i] >= table.Columns.Count)
							{
								errorMessage = mapping == MappingMethod.colname
									? "The table has no column named '" + values[i] + "'."
									: "The file has " + values.Count + " values a line; the table has " + table.Columns.Count + " columns.";
								return;
							}
						}
						if (firstLineHasNames)
						{
							continue;
						}
					}

					if (values.Count != columnOfValue.Length)
					{
						errorMessage = "Line " + (lineIndex + 1) + " has " + values.Count + " values instead of " + columnOfValue.Length + ".";
						return;
					}

					DataRow row = table.NewRow();
					for (int i = 0; i < values.Count; i++)
					{
						row[columnOfValue[i]] = values[i];
					}
					table.Rows.Add(row);
				}
			}
			catch (Exception ex)
			{
				errorMessage = ex.Message;
				return;
			}

			table.AcceptChanges();
			ReplaceTable(table);
		}

		private static List<string> SplitLine(string line, string separator)
		{
			List<string> values = new List<string>();
			StringBuilder value = new StringBuilder();
			bool quoted = false;
			int i = 0;
			while (i < line.Length)
			{
				if (line[i] == '"')
				{
					if (quoted && i + 1 < line.Length && line[i + 1] == '"')
					{
						value.Append('"');
						i += 2;
						continue;
					}
					quoted = !quoted;
					i++;
				}
				else if (!quoted && string.CompareOrdinal(line, i, separator, 0, separator.Length) == 0)
				{
					values.Add(value.ToString());
					value.Length = 0;
					i += separator.Length;
				}
				else
				{
					value.Append(line[i]);
					i++;
				}
			}
			values.Add(value.ToString());
			return values;
		}

		private DataTable CreateTable()
		{
			DataTable table = new DataTable(TABLE_NAME);
			LookupField keyField = KeyField;
			foreach (LookupField field in mFields)
			{
				Type type = string.IsNullOrEmpty(field.Type) ? typeof(string) : Type.GetType(field.Type, false) ?? typeof(string);
				DataColumn column = table.Columns.Add(field.FieldName, type);
				if (field == keyField)
				{
					column.AutoIncrement = field.AutoIncrement;
					if (field.AutoIncrement)
					{
						column.AutoIncrementSeed = 1;
					}
					table.PrimaryKey = new DataColumn[] { column };
				}
			}
			return table;
		}

		private void OnFieldsChanged(object sender, EventArgs e)
		{
			DataTable table = CreateTable();
			if (mTable != null)
			{
				// Values of the columns that remain are kept.
				try
				{
					table.Merge(mTable, false, MissingSchemaAction.Ignore);
				}
				catch (Exception)
				{
					table.Clear();
				}
			}
			ReplaceTable(table);
		}
	}
}
