/*
 * Pairs a ComponentTask with the ComponentTaskOperationType to apply to it; both values are set
 * once by the constructor and read-only afterwards, and collections of these are what
 * ComponentTransactionTaskEventArgs gives its handlers.
 */
namespace RaltaRix.Design
{
	/// <summary>
	/// Specifies the <see cref="ComponentTaskOperationType"/> to be performed on the task.
	/// </summary>
	public class ComponentTaskOperation
	{
		/// <summary>
		/// The <see cref="ComponentTask"/> associated with the operation.
		/// </summary>
		public ComponentTask Task { get; private set; }
		/// <summary>
		/// The <see cref="ComponentTaskOperationType"/> to perform on the associated item.
		/// </summary>
		public ComponentTaskOperationType OperationType { get; private set; }

		/// <summary>
		/// Initialize a new instance of <see cref="ComponentTaskOperation"/>.
		/// </summary>
		/// <param name="operationType">The <see cref="ComponentTaskOperationType"/> to perform.</param>
		/// <param name="task">The <see cref="ComponentTask"/> associated with the operation.</param>
		public ComponentTaskOperation(ComponentTaskOperationType operationType, ComponentTask task)
		{
			// The constructor takes the operation type first and the task second, the reverse of
			// the property order.
			this.OperationType = operationType;
			this.Task = task;
		}
	}
}
