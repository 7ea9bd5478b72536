namespace Torrovio.Design.Services
{
    /// <summary>The handler for the EnvironmentEdited event</summary>
    /// <param name="sender">The sender of the event.</param>
    /// <param name="e">Additional event arguments.</param>
    public delegate void EnvironmentEditedEventHandler(object sender, EditOverrideResultReceivedEventArgs e);
}
