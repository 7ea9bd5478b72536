/*
 * Gives DataGridViewColumnEx as the base item type for a column collection property and lists the
 * five Ex column types that can be created for it. Unlike the strip attributes, it adds no
 * metadata at runtime, because those column classes carry ObjectExplorerSelectionChange
 * themselves.
 */
using System.Collections.Generic;
using System;
using System.Windows.Forms;

namespace Torrovio.Controls.Components.DataGridView.Attributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public class DataGridViewCollectionItemTypeAttribute : Torrovio.Core.CollectionItemTypeAttribute
{
	public DataGridViewCollectionItemTypeAttribute() : base(typeof(Torrovio.Controls.Components.DataGridView.Columns.DataGridViewColumnEx)) { }

	public override IEnumerable<Type> GetItemNewTypes()
	{
		return new[]
		{
			typeof(Columns.DataGridViewTextBoxColumnEx),
			typeof(Columns.DataGridViewButtonColumnEx),
			typeof(Columns.DataGridViewCheckBoxColumnEx),
			typeof(Columns.DataGridViewImageColumnEx),
			typeof(Columns.DataGridViewComboBoxColumnEx),
		};
	}
}
