namespace RaltaRix.Design;

/// <summary>
/// A delegate to handle events from the DesignerEx object.
/// </summary>
/// <param name="sender">The object that sent the event.</param>
/// <param name="e">The arguments for the event.</param>
public delegate void DesignerEventExHandler(object sender, DesignerEventExArgs e);
