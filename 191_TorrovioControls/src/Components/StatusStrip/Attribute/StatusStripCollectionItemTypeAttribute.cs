/*
 * Lists the ToolStripItem types that can be created for a status strip's items: a label, a
 * progress bar and the two Ex drop-down buttons. On each call it first attaches
 * ObjectExplorerSelectionChangeAttribute(true) to every listed type through TypeDescriptor.
 */
using System.ComponentModel;
using Torrovio.Controls.Components.Common;
using Torrovio.RaltaRix;
using Cfg = Torrovio.Core.CollectionItemTypeAttribute;
using System;
using RaltaRix.Utils.Extensions;
using System.Windows.Forms;

namespace Torrovio.Controls.Components.StatusStrip.Attribute;

[AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = false)]
public class StatusStripCollectionItemTypeAttribute : Cfg
{
	public StatusStripCollectionItemTypeAttribute() : base(typeof(ToolStripItem)) { }

	public override System.Collections.Generic.IEnumerable<Type> GetItemNewTypes()
	{
		var newItemTypes = new Type[]
		{
			typeof(ToolStripStatusLabel),
			typeof(ToolStripProgressBar),
			typeof(ToolStripDropDownButtonEx),
			typeof(ToolStripSplitButtonEx),
		};

		newItemTypes.ForEach(type => TypeDescriptor.AddAttributes(type, new ObjectExplorerSelectionChangeAttribute(true)));

		return newItemTypes;
	}
}
