/*
 * Delegate signature for handlers that take a sender and RowAddedEventArgs.
 */
namespace RaltaRix.Controls
{
	public delegate void RowAddedEventHandler(object sender, RowAddedEventArgs e);

} // End namespace.
