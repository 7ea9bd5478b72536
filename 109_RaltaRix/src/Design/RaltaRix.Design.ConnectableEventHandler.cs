/*
 * Handler signature for connectable added and removed events.
 */
namespace RaltaRix.Design;

public delegate void ConnectableEventHandler(object sender, ConnectableEventArgs e);
