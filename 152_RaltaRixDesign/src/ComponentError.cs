namespace RaltaRix.Design
{
	/// <summary>
	/// An error a design component met with one of its components while loading or resolving it.
	/// </summary>
	public class ComponentError
	{
		/// <summary>
		/// The unique id of the component in error.
		/// </summary>
		public ComponentIdentity UniqueId { get; set; }

		public string ErrorMessage { get; set; }

		/// <summary>
		/// The kind of error, such as an exception or an id that could not be resolved.
		/// </summary>
		public string ErrorType { get; set; }
	}
}
