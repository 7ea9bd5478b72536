namespace RaltaRix.Design;

/// <summary>
/// Represents the delegate used for raising the ComponentRenamed event.
/// </summary>
public delegate void ComponentRenamingEventHandler(object sender, ComponentRenamingEventArgs e);
