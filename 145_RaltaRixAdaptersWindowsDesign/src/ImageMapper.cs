namespace RaltaRix.Adapters.Windows.Design
{
    /// <summary>
    /// The three handlers share one signature; only their names differ.
    /// </summary>
    public delegate void RectangleSelectedEventHandler(object sender, RectangleEventArgs e);
    public delegate void RectangleDeletedEventHandler(object sender, RectangleEventArgs e);
    public delegate void RectangleCreatedEventHandler(object sender, RectangleEventArgs e);
}
