/*
 * Numbering starts at 1, so PushButton is 1 up to DropDownButton at 4, and zero names no style.
 */
namespace RaltaRix.DotNetControls
{
    public enum ToolBarButtonStyle { PushButton = 1, ToggleButton, Separator, DropDownButton }
}
