/*
 * Handler signature for events that carry ComponentDesignerEventArgs.
 */
namespace RaltaRix.Design;

public delegate void ComponentDesignerEventHandler(object sender, ComponentDesignerEventArgs e);
