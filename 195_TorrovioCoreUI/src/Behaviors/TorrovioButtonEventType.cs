namespace Torrovio.Core.UI.Behaviors
{
    /// <summary>
    /// The drop down events a <see cref="Controls.TorrovioButton"/> passes on from the button in its template.
    /// </summary>
    public enum TorrovioButtonEventType
    {
        DropDownOpening,
        DropDownOpened,
        DropDownClosed
    }
}
