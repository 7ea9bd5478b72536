/*
 * Handler signature for events that carry DesignerRenamedEventArgs.
 */
namespace RaltaRix.Design;

public delegate void DesignerRenamedEventHandler(object sender, DesignerRenamedEventArgs e);
