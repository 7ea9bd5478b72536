/*
 * Extends SfDataGrid with string-based cell access by grid row index and by column position or
 * MappingName. Each Get, Set and Select method checks its indexes and turns the row index into a
 * record index with DataGridIndexResolver. It then takes the record from View.Records, or from the
 * top-level group's display elements when the view is grouped. GetValue and SetValue read or write
 * that record by reflection. Failures come back as false with a message and are logged, using
 * services that OnInitializationComplete takes from the Site, so that call must come first.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Reflection;
using System.Resources;
using Torrovio.Core.Services;
using Torrovio.Shared;
using Torrovio.RaltaRix;
using RaltaRix.Utils.Extensions;
using Syncfusion.Data;
using Syncfusion.WinForms.DataGrid;
using Syncfusion.WinForms.DataGrid.Enums;
using RaltaRix.Serialization;
using RaltaRix.TypeManagement;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls.Components;

[ToolboxItem(true)]
// S2325 - RaltaRix requirement
[SuppressMessage("Usage", "CA1822:Mark members as static", Justification = "RaltaRix")]
[global::RaltaRix.Design.DesignName("DataGrid")]
[DesignerCategory("Code")]
[ExcludeFromCodeCoverage]
[IgnoreChildComponent]
public class SfDataGridExtended :
	SfDataGrid,
	IPostInitialization
{
	/// <summary>
	/// OnInitializationComplete must run before any method here meets an error, since every catch
	/// block uses this logger.
	/// </summary>
	private ILogger? mLogger = null;
	/// <summary>
	/// Used only by SetValue to convert the incoming string to a property's type.
	/// </summary>
	private ITypeConversionService? mTypeConversionService = null;

	#region Overrides

	/// <summary>
	/// Pulls both services from the Site. A grid that is not sited cannot be initialized and throws
	/// ApplicationException naming its type.
	/// </summary>
	[global::RaltaRix.TypeManagement.MemberVisibility(global::RaltaRix.TypeManagement.MemberVisibilityLevel.System)]
	// S2325 - Event handler must be an instance method
	[SuppressMessage("Usage", "CA1822:Mark members as static", Justification = "Event handler")]
	public virtual void OnInitializationComplete(object sender)
	{
		if (Site == null)
		{
			throw new ApplicationException($"Component {GetType()} is not sited.");
		}

		mLogger = Site!.GetService<ILogger>(true)!;
		mTypeConversionService = Site!.GetService<ITypeConversionService>(true)!;
	}

	#endregion

	#region Properties

	[Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
	public new int SelectedIndex { get => base.SelectedIndex; set => base.SelectedIndex = value; }

	#endregion

	#region Methods

	#region Get

	/// <summary>
	/// Maps a column position to its MappingName, then calls the name overload. With three columns,
	/// columnIndex 2 reads Columns[2], while 3 or -1 is caught here and returns false with the
	/// exception message.
	/// </summary>
	public bool GetCellValue(int rowIndex, int columnIndex, out string? result, out string? errorMessage)
	{
		result = string.Empty;
		errorMessage = string.Empty;

		try
		{
			if (rowIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(rowIndex));
			}

			if (columnIndex < 0 || columnIndex >= Columns.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(columnIndex));
			}

			var columnName = Columns[columnIndex].MappingName;
			return GetCellValue(rowIndex, columnName, out result, out errorMessage);
		}
		catch (Exception ex)
		{
			mLogger!.LogError(nameof(SfDataGridExtended), ex, $"Exception in {nameof(GetCellValue)}");
			errorMessage = ex.Message;
			return false;
		}
	}

	/// <summary>
	/// rowIndex is a grid row, not a record, and a negative resolved index means the row holds no
	/// record. Success means GetValue gave non-null, which includes an empty string for a null
	/// property value.
	/// </summary>
	public bool GetCellValue(int rowIndex, string columnName, out string? result, out string? errorMessage)
	{
		result = string.Empty;
		errorMessage = string.Empty;

		try
		{
			if (rowIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(rowIndex));
			}

			var recordIndex = DataGridIndexResolver.ResolveToRecordIndex(TableControl, rowIndex);

			if (recordIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(rowIndex));
			}

			// Ungrouped, the record index addresses View.Records. Grouped, it addresses display
			// elements, and any element whose IsRecords is not true is rejected.
			if (View.TopLevelGroup == null)
			{
				var recordItem = View.Records.GetItemAt(recordIndex);
				result = GetValue(recordItem, columnName, out errorMessage);
				return result != null;
			}

			var displayElement = View.TopLevelGroup.DisplayElements[recordIndex];

			if (displayElement?.IsRecords != true)
			{
				throw new ApplicationException("Invalid row type");
			}

			var recordEntryItem = ((RecordEntry)displayElement).Data;
			result = GetValue(recordEntryItem, columnName, out errorMessage);

			return result != null;
		}
		catch (Exception ex)
		{
			mLogger!.LogError(nameof(SfDataGridExtended), ex, $"Exception in {nameof(GetCellValue)}");
			errorMessage = ex.Message;

			return false;
		}
	}

	/// <summary>
	/// Fails without logging when there is no current cell or column.
	/// </summary>
	public bool GetCurrentCellValue(out string? result, out string? errorMessage)
	{
		if (CurrentCell?.Column == null)
		{
			result = string.Empty;
			errorMessage = "No current cell";
			return false;
		}

		return GetCellValue(CurrentCell.RowIndex, CurrentCell.Column.MappingName, out result, out errorMessage);
	}

	/// <summary>
	/// Reads the columns in order and stops at the first failing cell. With three columns where the
	/// second fails, the call returns false and result stays an empty array, never a partial one.
	/// </summary>
	public bool GetRowValues(int rowIndex, out string[]? result, out string? errorMessage)
	{
		result = Array.Empty<string>();
		errorMessage = string.Empty;

		try
		{
			if (rowIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(rowIndex));
			}

			List<string> results = [];

			foreach (var col in Columns)
			{
				if (!GetCellValue(rowIndex, col.MappingName, out var value, out errorMessage))
				{
					return false;
				}

				results.Add(value!);
			}

			result = results.ToArray();

			return true;
		}
		catch (Exception ex)
		{
			mLogger!.LogError(nameof(SfDataGridExtended), ex, $"Exception in {nameof(GetRowValues)}");
			errorMessage = ex.Message;

			return false;
		}
	}

	#endregion

	#region Set

	public bool SetCellValue(int rowIndex, int columnIndex, string value, out string? errorMessage)
	{
		errorMessage = string.Empty;

		try
		{
			if (rowIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(rowIndex));
			}

			if (columnIndex < 0 || columnIndex >= Columns.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(columnIndex));
			}

			var columnName = Columns[columnIndex].MappingName;

			return SetCellValue(rowIndex, columnName, value, out errorMessage);
		}
		catch (Exception ex)
		{
			mLogger!.LogError(nameof(SfDataGridExtended), ex, $"Exception in {nameof(SetCellValue)}");
			errorMessage = ex.Message;

			return false;
		}
	}

	public bool SetCellValue(int rowIndex, string columnName, string value, out string? errorMessage)
	{
		errorMessage = string.Empty;

		try
		{
			if (rowIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(rowIndex));
			}

			var recordIndex = DataGridIndexResolver.ResolveToRecordIndex(TableControl, rowIndex);

			if (recordIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(rowIndex));
			}

			if (View.TopLevelGroup == null)
			{
				var recordItem = View.Records.GetItemAt(recordIndex);
				return SetValue(recordItem, columnName, value, out errorMessage);
			}

			var displayElement = View.TopLevelGroup?.DisplayElements[recordIndex];

			if (displayElement?.IsRecords != true)
			{
				throw new ApplicationException("Invalid row type");
			}

			var recordEntryItem = ((RecordEntry)displayElement).Data;
			return SetValue(recordEntryItem, columnName, value, out errorMessage);
		}
		catch (Exception ex)
		{
			mLogger!.LogError(nameof(SfDataGridExtended), ex, $"Exception in {nameof(SetCellValue)}");
			errorMessage = ex.Message;

			return false;
		}
	}

	#endregion

	#region Select

	/// <summary>
	/// Both indexes and the display element are checked before selection settings change, so a
	/// failed call leaves them as they were.
	/// </summary>
	public bool SelectCell(int rowIndex, int columnIndex, out string? errorMessage)
	{
		errorMessage = string.Empty;

		try
		{
			if (rowIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(rowIndex));
			}

			if (columnIndex < 0 || columnIndex >= Columns.Count)
			{
				throw new ArgumentOutOfRangeException(nameof(columnIndex));
			}

			var recordIndex = DataGridIndexResolver.ResolveToRecordIndex(TableControl, rowIndex);

			if (recordIndex < 0)
			{
				throw new ArgumentOutOfRangeException(nameof(rowIndex));
			}

			var column = Columns[columnIndex];

			if (View.TopLevelGroup == null)
			{
				var recordItem = View.Records.GetItemAt(recordIndex);

				// Forces single-cell selection, overriding any earlier SetSelectionParams. Callers
				// wanting another mode must set it again afterwards.
				SelectionMode = GridSelectionMode.Single;
				SelectionUnit = SelectionUnit.Cell;
				base.SelectCell(recordItem, column);

				return true;
			}

			var displayElement = View.TopLevelGroup?.DisplayElements[recordIndex];

			if (displayElement?.IsRecords != true)
			{
				throw new ApplicationException("Invalid row type");
			}

			SelectionMode = GridSelectionMode.Single;
			SelectionUnit = SelectionUnit.Cell;
			base.SelectCell(((RecordEntry)displayElement).Data, column);

			return true;
		}
		catch (Exception ex)
		{
			mLogger!.LogError(nameof(SfDataGridExtended), ex, $"Exception in {nameof(SelectCell)}");
			errorMessage = ex.Message;

			return false;
		}
	}

	/// <summary>
	/// The first MappingName matching case-insensitively under the invariant culture wins. No match
	/// leaves -1, which the index overload rejects, returning false with the out-of-range message.
	/// </summary>
	public bool SelectCell(int rowIndex, string columnName, out string? errorMessage)
	{
		var columnIndex = -1;

		for (var i = 0; i < Columns.Count; i++)
		{
			var col = Columns[i];

			if (string.Equals(col.MappingName, columnName, StringComparison.InvariantCultureIgnoreCase))
			{
				columnIndex = i;
				break;
			}
		}

		return SelectCell(rowIndex, columnIndex, out errorMessage);
	}

	public void SetSelectionParams(GridSelectionMode mode, SelectionUnit unit)
	{
		SelectionMode = mode;
		SelectionUnit = unit;
	}

	#endregion

	#region Utils

	/// <summary>
	/// Looks for a public property named columnName first, then a string indexer through get_Item,
	/// as on DataRowView. A null value becomes an empty string, and null is returned only on
	/// failure.
	/// </summary>
	private string? GetValue(object? recordItem, string columnName, out string? errorMessage)
	{
		errorMessage = string.Empty;

		try
		{
			if (recordItem == null)
			{
				throw new ApplicationException("Row not found");
			}

			Type type = recordItem.GetType();

			// Try to get the property first
			PropertyInfo? proInfo = type.GetProperty(columnName);

			if (proInfo != null)
			{
				return proInfo.GetValue(recordItem)?.ToString() ?? string.Empty;
			}

			// Try to get the indexer
			MethodInfo? mi = type.GetMethod("get_Item", [typeof(string)]);

			if (mi == null)
			{
				throw new ApplicationException("Unable to access item getter");
			}

			return mi.Invoke(recordItem, [columnName])?.ToString() ?? string.Empty;
		}
		catch (Exception ex)
		{
			// Reflection wraps exceptions thrown by the invoked accessor, so unwrapping gives
			// errorMessage the underlying message.
			if (ex is TargetInvocationException && ex.InnerException != null)
			{
				ex = ex.InnerException;
			}

			mLogger!.LogError(nameof(SfDataGridExtended), ex, $"Exception getting value.");
			errorMessage = ex.Message;
			return null;
		}
	}

	/// <summary>
	/// A property receives the string converted by the type conversion service once CanConvert
	/// allows it. The set_Item(string, object) indexer gets the raw string unconverted. An int
	/// property given "42" gets the converted value, while an indexer stores "42".
	/// </summary>
	private bool SetValue(object? recordItem, string columnName, string value, out string? errorMessage)
	{
		errorMessage = string.Empty;

		try
		{
			if (recordItem == null)
			{
				throw new ApplicationException("Row not found");
			}

			Type type = recordItem.GetType();

			// Try to get the property first
			PropertyInfo? proInfo = type.GetProperty(columnName);

			if (proInfo != null)
			{
				if (!mTypeConversionService!.CanConvert(typeof(string), proInfo.PropertyType))
				{
					throw new ApplicationException($"Unable to convert value to {proInfo.PropertyType}");
				}

				proInfo.SetValue(recordItem, mTypeConversionService.ConvertTo(value, proInfo.PropertyType));
				return true;
			}

			// Try finding the indexer
			MethodInfo? mi = type.GetMethod("set_Item", [typeof(string), typeof(object)]);

			if (mi == null)
			{
				throw new ApplicationException("Unable to access item setter");
			}

			mi.Invoke(recordItem, [columnName, value]);

			return true;
		}
		catch (Exception ex)
		{
			if (ex is TargetInvocationException && ex.InnerException != null)
			{
				ex = ex.InnerException;
			}

			mLogger!.LogError(nameof(SfDataGridExtended), ex, $"Exception setting value.");
			errorMessage = ex.Message;
			return false;
		}
	}

	#endregion

	#endregion

	#region Properties

	/// <summary>
	/// Content visibility makes the designer serialize the columns inside the collection rather
	/// than the collection reference.
	/// </summary>
	[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
	[Cloneable(true)]
	public new Columns Columns { get => base.Columns; set => base.Columns = value; }

	#endregion
}
