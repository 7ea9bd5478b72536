/*
 * Describes one row of a table schema as two ordered cell lists, match cells and data cells, each
 * cell with its own column. ToJavascript turns the row, and each cell through its own
 * ToJavascript, into a JSON-style object for client script. Cells, SchemaCellAtColumn and
 * RemoveCell treat both lists as one pool, while Clone makes a deep copy that keeps the same Id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using System.Runtime.CompilerServices;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// NB: Internal use only: Represents a defined row of a table.
	/// </summary>
	public sealed class TableSchemaRow : ITableSchemaPart, ICloneable
	{
		/// <summary>
		/// Defaults to Guid.Empty; within this class only the setter and Clone change it.
		/// </summary>
		private Guid mParentSchemaPartId;

		/// <summary>
		/// Property: Id, used for JavaScript
		/// </summary>
		/// <exclude />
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

		/// <summary>
		/// Property: Id, used for JavaScript
		/// </summary>
		/// <exclude />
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

		/// <summary>
		/// Method: ToJavaScript, used for JavaScript
		/// </summary>
		/// <exclude />
		public string ToJavascript()
		{
			// The flag puts a comma before every item except the first, so an empty list yields an
			// empty array body and a single cell yields no comma.
			bool first= true;
			StringBuilder matchCellsString = new StringBuilder();
			foreach (ITableSchemaPart child in this.MatchCells)
			{
				if (!first)
				{
					matchCellsString.Append(",");
				}
				matchCellsString.Append(child.ToJavascript());
				first= false;
			}
			
			// Resetting the flag lets the data-cell list start without a leading comma.
			first= true;
			
			StringBuilder dataCellsString = new StringBuilder();
			foreach (ITableSchemaPart child in this.DataCells)
			{
				if (!first)
				{
					dataCellsString.Append(",");
				}
				dataCellsString.Append(child.ToJavascript());
				first= false;
			}
			
			// Doubled braces are literal braces in string.Format, and the Guid prints in its
			// default hyphenated form; a row with no cells gives
			// {"type":"row","id":"<guid>","matchCells":[],"dataCells":[]}.
			return string.Format(@"{{""type"":""row"",""id"":""{0}"",""matchCells"":[{1}],""dataCells"":[{2}]}}", this.Id, matchCellsString.ToString(), dataCellsString.ToString());
		}

		private List<TableSchemaMatchCell> mMatchCells = new List<TableSchemaMatchCell>();
		private List<TableSchemaDataCell> mDataCells = new List<TableSchemaDataCell>();
		/// <summary>
		/// Each new row gets a fresh Guid, but Clone overwrites it so that a copy shares the
		/// source's Id.
		/// </summary>
		private Guid mId = Guid.NewGuid();

		/// <summary>
		/// A collection of match <c>TableSchemaCell</c> objects.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.MacroVisible)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<TableSchemaMatchCell> MatchCells
		{
			[DebuggerStepThrough]
			get
			{
				return mMatchCells;
			}
		}

		/// <summary>
		/// A collection of data <c>TableSchemaCell</c> objects.
		/// </summary>
		[Browsable(false)]
		[MemberVisibility(MemberVisibilityLevel.MacroVisible)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		public List<TableSchemaDataCell> DataCells
		{
			[DebuggerStepThrough]
			get
			{
				return mDataCells;
			}
		}


		/// <summary>
		/// An enumerator for all <c>TableSchemaCell</c> objects.  Both match and data cells are returned.
		/// </summary>
		[Browsable(false)]
		public IEnumerable<TableSchemaCell> Cells
		{
			// Data cells are yielded before match cells, which decides which cell
			// SchemaCellAtColumn finds first when both kinds share a column.
			get
			{
				foreach (TableSchemaCell child in mDataCells)
				{
					yield return child;
				}
				foreach (TableSchemaCell child in mMatchCells)
				{
					yield return child;
				}
			}
		}


		/// <summary>
		/// Returns the first <c>TableSchemaCell</c> that matches the specified column.
		/// </summary>
		/// <param name="column">The column to match against.</param>
		/// <returns>The the <c>TableSchemaCell</c> at the specified column.</returns>
		public TableSchemaCell SchemaCellAtColumn(int column)
		{
			// A linear scan over Cells: if a data cell and a match cell both sit in column 3, the
			// data cell is returned, and a column with no cell gives null.
			foreach (TableSchemaCell schemaCell in this.Cells)
			{
				if (schemaCell.Column == column)
					return schemaCell;
			}

			return null;
		}

		/// <summary>
		/// Removes the specified <c>TableSchemaCell</c> from this <c>TableSchemaRow</c>.
		/// </summary>
		/// <param name="schemaCell">The <c>TableSchemaCell</c> to remove.</param>
		/// <returns>true if successful, else false.</returns>
		public bool RemoveCell(TableSchemaCell schemaCell)
		{
			// Match cells are removed from the match list; every other cell is cast to
			// TableSchemaDataCell and removed from the data list, and the result is false when the
			// cell is not in the list it was sent to.
			if (schemaCell is TableSchemaMatchCell)
				return (this.mMatchCells.Remove(schemaCell as TableSchemaMatchCell));
			return (this.mDataCells.Remove(schemaCell as TableSchemaDataCell));
		}

		/// <summary>
		/// Overriden <c>ToString</c> method.
		/// </summary>
		/// <returns>The object as a string.</returns>
		[DebuggerStepThrough]
		public override string ToString()
		{
			return "TableSchemaRow : " + mId.ToString();
		}

		/// <summary>
		/// Creates a clone of this <c>TableSchemaRow</c> instance.
		/// </summary>
		/// <returns>The clone of this <c>TableSchemaRow</c></returns>
		public object Clone()
		{
			// The constructor's new Guid is replaced by the source Id, and every cell is cloned
			// rather than shared, so editing the copy's cells leaves this row's cells unchanged.
			TableSchemaRow clone = new TableSchemaRow();
			clone.mId = this.mId;
			clone.mParentSchemaPartId = this.mParentSchemaPartId;
			foreach (TableSchemaMatchCell cell in this.mMatchCells)
			{
				TableSchemaMatchCell childClone = (TableSchemaMatchCell)cell.Clone();
				clone.mMatchCells.Add(childClone);
			}
			foreach (TableSchemaDataCell cell in this.mDataCells)
			{
				TableSchemaDataCell childClone = (TableSchemaDataCell)cell.Clone();
				clone.mDataCells.Add(childClone);
			}
			return clone;
		}


	}


}
