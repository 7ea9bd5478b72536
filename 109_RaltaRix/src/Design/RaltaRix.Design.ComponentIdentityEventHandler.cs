/*
 * Handler signature for events that carry ComponentIdentityEventArgs.
 */
namespace RaltaRix.Design;

public delegate void ComponentIdentityEventHandler(object sender, ComponentIdentityEventArgs e);
