/*
 * Handler signature for events that report a designer edit status change.
 */
namespace RaltaRix.Design;
public delegate void DesignerEditStatusChangedEventHandler(object sender, DesignerEditStatusChangedEventArgs e);
