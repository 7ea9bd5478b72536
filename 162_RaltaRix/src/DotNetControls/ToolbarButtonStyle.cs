/*
 * Lists the styles a toolbar button can take. Numbering starts at one, so a default-initialized
 * value matches none of the members.
 */
using System.Windows.Forms;
using VeracodeAttributes;

namespace RaltaRix.DotNetControls
{
    [TorrovioVeracode(Severity = TorrovioVeracodeAttribute.TORROVIO_VC_LEVEL_CATEGORY_MISSING, Comment = "Compilation of the source file fails due to TorrovioVeracode header being sandwiched between namespace.")]
    public enum ToolBarButtonStyle
    {
        PushButton = 1,
        ToggleButton = 2,
        Separator = 3,
        DropDownButton = 4,
    }
}
