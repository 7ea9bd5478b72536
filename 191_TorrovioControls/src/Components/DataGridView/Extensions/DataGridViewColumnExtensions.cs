/*
 * Column helpers. Copy carries nine settings from one column onto another, and GetCustomColumnType
 * picks the Ex column type that matches a built-in column.
 */
using Torrovio.Controls.Components.DataGridView.Columns;
using System;
using System.Diagnostics.CodeAnalysis;

namespace Torrovio.Controls.Components.DataGridView.Extensions;

[ExcludeFromCodeCoverage]
public static class DataGridViewColumnExtensions
{
	public static void Copy(this System.Windows.Forms.DataGridViewColumn? source, System.Windows.Forms.DataGridViewColumn? target)
	{
		// A null on either side makes Copy do nothing rather than fail.
		if (source == null || target == null)
		{
			return;
		}

		// Copy properties
		target.Name = source.Name;
		target.DataPropertyName = source.DataPropertyName;
		target.HeaderText = source.HeaderText;
		target.DefaultCellStyle = source.DefaultCellStyle;
		target.ValueType = source.ValueType;
		target.ReadOnly = source.ReadOnly;
		target.Visible = source.Visible;
		target.Width = source.Width;
		target.Frozen = source.Frozen;
	}

	public static Type? GetCustomColumnType(this System.Windows.Forms.DataGridViewColumn? column)
	{
		if (column == null)
		{
			return null;
		}

		// The first matching arm wins, so subclasses match too. A DataGridViewTextBoxColumnEx maps
		// to itself, while a DataGridViewLinkColumn falls to the default and keeps its own type.
		return column switch
		{
			System.Windows.Forms.DataGridViewTextBoxColumn => typeof(DataGridViewTextBoxColumnEx),
			System.Windows.Forms.DataGridViewCheckBoxColumn => typeof(DataGridViewCheckBoxColumnEx),
			System.Windows.Forms.DataGridViewButtonColumn => typeof(DataGridViewButtonColumnEx),
			System.Windows.Forms.DataGridViewComboBoxColumn => typeof(DataGridViewComboBoxColumnEx),
			System.Windows.Forms.DataGridViewImageColumn => typeof(DataGridViewImageColumnEx),
			_ => column.GetType(),
		};
	}
}
