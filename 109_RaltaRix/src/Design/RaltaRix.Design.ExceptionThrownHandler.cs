/*
 * Handler signature for events that report a thrown exception.
 */
namespace RaltaRix.Design;

public delegate void ExceptionThrownHandler(object sender, ExceptionThrownEventArgs e);
