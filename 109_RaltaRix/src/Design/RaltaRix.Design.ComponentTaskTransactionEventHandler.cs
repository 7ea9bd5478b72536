/*
 * Handler signature for task transaction events, carrying ComponentTransactionTaskEventArgs.
 */
namespace RaltaRix.Design;

public delegate void ComponentTaskTransactionEventHandler(object sender, ComponentTransactionTaskEventArgs args);
