/*
 * Handler signature for task added and removed events, carrying ComponentTaskEventArgs.
 */
namespace RaltaRix.Design;

public delegate void ComponentTaskEventHandler(object sender, ComponentTaskEventArgs args);
