/*
 * Lists the eight ToolStripItem types that can be created for a tool strip's items, mixing the Ex
 * button, label and drop-down types with plain ToolStrip controls. On each call it first attaches
 * ObjectExplorerSelectionChangeAttribute(true) to every listed type through TypeDescriptor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Torrovio.Controls.Components.Common;
using Torrovio.RaltaRix;
using Cfg = Torrovio.Core.CollectionItemTypeAttribute;
using System;
using RaltaRix.Utils.Extensions;
using System.Windows.Forms;

namespace Torrovio.Controls.Components.ToolStrip.Attributes;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public class ToolStripCollectionItemTypeAttribute : Cfg
{
	public ToolStripCollectionItemTypeAttribute() : base(typeof(ToolStripItem)) { }

	public override IEnumerable<Type> GetItemNewTypes()
	{
		var newItemTypes = new Type[]
		{
			typeof(ToolStripButtonEx),
			typeof(ToolStripLabelEx),
			typeof(ToolStripSplitButtonEx),
			typeof(ToolStripDropDownButtonEx),
			typeof(ToolStripSeparator),
			typeof(ToolStripComboBox),
			typeof(ToolStripTextBox),
			typeof(ToolStripProgressBar),
		};

		newItemTypes.ForEach(type => TypeDescriptor.AddAttributes(type, new ObjectExplorerSelectionChangeAttribute(true)));

		return newItemTypes;
	}
}
