/*
 * Event data reporting an exception raised from a design component's event; the component and
 * exception are fixed at construction, and handlers set the writable Handled flag to tell the
 * raiser the exception was dealt with.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about an exception thrown from a <see cref="IDesignComponent"/>.
	/// </summary>
	public class ExceptionThrownEventArgs : EventArgs
	{
		/// <summary>
		/// The <see cref="IDesignComponent"/> whose event threw an exception.
		/// </summary>
		public IDesignComponent DesignComponent { get; private set; }
		/// <summary>
		/// The exception that occurred.
		/// </summary>
		public Exception Exception { get; private set; }
		/// <summary>
		/// Flag indicating whether the exception has been handled.
		/// </summary>
		public bool Handled { get; set; }
		/// <summary>
		/// Initialize a new instance of <see cref="ExceptionThrownEventArgs"/>.
		/// </summary>
		/// <param name="designComp">The <see cref="IDesignComponent"/> whose event threw an exception.</param>
		/// <param name="exception">The exption that occured.</param>
		public ExceptionThrownEventArgs (IDesignComponent designComp, Exception exception)
		{
            // Handled is never set here, so it starts false and the exception counts as unhandled
            // until some handler sets it.
            this.DesignComponent = designComp;
			this.Exception = exception;
		}
	}
}
