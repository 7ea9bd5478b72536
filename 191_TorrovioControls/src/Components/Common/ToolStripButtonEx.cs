/*
 * A ToolStripButton that shows text by default. When it gets an owner and its Text is blank but
 * its Name is not, it takes its Name as its Text.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Torrovio.Controls.Components.Common;

[ExcludeFromCodeCoverage]
public class ToolStripButtonEx : ToolStripButton
{
	protected override ToolStripItemDisplayStyle DefaultDisplayStyle => ToolStripItemDisplayStyle.Text;

	protected override void OnOwnerChanged(EventArgs e)
	{
		base.OnOwnerChanged(e);

		if (string.IsNullOrWhiteSpace(Name))
		{
			return;
		}

		if (string.IsNullOrWhiteSpace(Text))
		{
			Text = Name;
		}
	}
}
