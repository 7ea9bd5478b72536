using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Used inside a delete event handler that should cancel delete but
	/// without throwing an exception.
	/// </summary>
	public class DeleteAbortedException : ApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DeleteAbortedException"/> class.
		/// </summary>
		/// <param name="message">The message.</param>
		public DeleteAbortedException(string message)
			: base(message)
		{
		}
	}
}
