/*
 * Lists the item types that can be created for a ToolStripItem collection property, with
 * ToolStripItem passed to the Cfg base. Each call returns the same four types and attaches
 * metadata to them first.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Torrovio.Controls.Components.Common;
using Torrovio.RaltaRix;
using Cfg = Torrovio.Core.CollectionItemTypeAttribute;
using System;
using RaltaRix.Utils.Extensions;
using System.Windows.Forms;

namespace Torrovio.Controls.Components.Attributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public class StripDropDownButtonCollectionItemTypeAttribute : Cfg
{
	public StripDropDownButtonCollectionItemTypeAttribute() : base(typeof(ToolStripItem)) { }

	public override IEnumerable<Type> GetItemNewTypes()
	{
		var newItemTypes = new Type[]
		{
			typeof(ToolStripMenuItemEx),
			typeof(ToolStripComboBox),
			typeof(ToolStripSeparator),
			typeof(ToolStripTextBox),
		};

		// This runs on every call. It attaches ObjectExplorerSelectionChangeAttribute(true) to
		// each type through TypeDescriptor, so readers of TypeDescriptor attributes see it but
		// plain reflection does not.
		newItemTypes.ForEach(type => TypeDescriptor.AddAttributes(type, new ObjectExplorerSelectionChangeAttribute(true)));

		return newItemTypes;
	}
}
