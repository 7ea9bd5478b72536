/*
 * Code-behind for a user control whose content comes entirely from its XAML; it only loads that
 * markup.
 */
using System.CodeDom.Compiler;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Torrovio.RobotRuntimeHelper.UI.Controls;

public partial class GroupBoxExtended : UserControl
{
	public GroupBoxExtended()
	{
		InitializeComponent();
	}
}
