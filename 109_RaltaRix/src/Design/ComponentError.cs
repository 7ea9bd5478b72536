namespace RaltaRix.Design
{
	/// <summary>
	/// An error a design component met on one of its components (see <see cref="IDesignComponentErrorProvider"/>).
	/// </summary>
	public class ComponentError
	{
		/// <summary>
		/// The <see cref="ComponentIdentity"/> of the component in error.
		/// </summary>
		public ComponentIdentity UniqueId { get; set; }
		/// <summary>
		/// The error text.
		/// </summary>
		public string ErrorMessage { get; set; }
		/// <summary>
		/// The kind of error.
		/// </summary>
		public string ErrorType { get; set; }
	}
}
