/*
 * Wraps an exception raised during automated execution together with the execution state it
 * happened in. The key container, local stack and initiating args are taken from the executing
 * args, which also become the inner args so the chain continues through them.
 */
using System;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Provides pertinent information about exceptions that were thrown (and not yet handled)
	/// by automated execution.
	/// </summary>
	public class ExceptionEventArgs: ExecutionEventArgs
	{
		Exception mException;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="executingArgs">The executing args.</param>
        /// <param name="exception">The exception.</param>
		public ExceptionEventArgs(ExecutionEventArgs executingArgs, Exception exception) : base(executingArgs.KeyContainer, executingArgs.LocalStack, executingArgs, executingArgs.InitiatingEventArgs)
		{
			mException = exception;
		}

		/// <summary>
		/// Gets the exception.
		/// </summary>
		/// <value>The exception.</value>
		public Exception Exception
		{
			get
			{
				return mException;
			}
		}
	}
}
