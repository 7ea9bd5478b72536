// The table-schema and HTML-table interfaces that TableSchema*, TableMatchCache*,
// TableSchemaMatcher, the HtmlTable*Element classes and the table designer use, with the members they call.
using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// A part of a table schema (the table, a section, a row or a cell).
	/// </summary>
	public interface ITableSchemaPart : ICloneable
	{
		Guid Id { get; set; }

		/// <summary>
		/// Id of the schema part that holds this one (Guid.Empty for the table).
		/// </summary>
		Guid ParentSchemaPartId { get; set; }

		/// <summary>
		/// The part as JSON for the in-page matching script.
		/// </summary>
		string ToJavascript();
	}

	/// <summary>
	/// A table schema part that carries a name.
	/// </summary>
	public interface INameableTableSchemaPart : ITableSchemaPart
	{
		string Name { get; set; }
	}

	/// <summary>
	/// A table schema part that lays out other parts (the table and its sections).
	/// </summary>
	public interface ITableSchemaContainer
	{
		Guid Id { get; }

		List<ITableSchemaPart> Layout { get; }
	}

	/// <summary>
	/// A schema match found while matching, applied once the whole layout has matched.
	/// </summary>
	public interface ITableSchemaMatch
	{
		void ApplyMatch();

		int LastRowIndex { get; }
	}

	/// <summary>
	/// An HTML table, in process or through a proxy.
	/// </summary>
	public interface IHtmlTable
	{
		IIndexedCollection Rows { get; }
	}

	/// <summary>
	/// A row of an HTML table.
	/// </summary>
	public interface IHtmlTableRow
	{
		IIndexedCollection Cells { get; }
	}

	/// <summary>
	/// A cell of an HTML table row.
	/// </summary>
	public interface IHtmlTableCell
	{
		int Index { get; }

		int ColumnSpan { get; }

		int RowSpan { get; }

		string TagName { get; }

		string InnerText { get; }
	}

	/// <summary>
	/// Where a cell stands in the spaced grid of its table.
	/// </summary>
	public enum TableCellPosition
	{
		Default,
		Left,
		Right,
		CenterHorizontal,
		Top,
		TopLeft,
		TopRight,
		TopCenter,
		Bottom,
		BottomLeft,
		BottomRight,
		BottomCenter,
		CenterVertical,
		LeftCenter,
		RightCenter,
		Center,
	}
}
