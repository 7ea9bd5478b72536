/*
 * Describes an exception raised while an automation event link was executing: the exception, the
 * link being traversed, the object that started the transaction and that run's execution args.
 * Everything is fixed at construction except Handled and InExceptionHandler, which stay settable
 * afterwards and start false.
 */
using System;
using RaltaRix.Automation.Links;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Provides information about exceptions that occur during automation event link execution.
	/// </summary>
	public class LinkExceptionEventArgs: EventArgs
	{
		Exception mException;
		EventLink mEventLink;
		object mInitiatingObject;
		bool mHandled;
		bool mInExceptionHandler;
		ExecutionEventArgs mExecutionEventArgs;

		/// <summary>
		/// Gets the exception that occurred during execution.
		/// </summary>
		/// <value>The exception.</value>
		public Exception Exception
		{
			get
			{
				return mException;
			}
		}

        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
        public ExecutionEventArgs ExecutionEventArgs
        {
            get
            {
                return this.mExecutionEventArgs;
            }
        }

        /// <summary>
        /// Reads through the stored execution args and keeps no copy of its own, so it needs those
        /// args to be non-null.
        /// </summary>
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public KeyContainer KeyContainer
		{
			get
			{
				return this.mExecutionEventArgs.KeyContainer;
			}
		}

		/// <summary>
		/// Gets the message that may be associated with the exception.
		/// </summary>
		/// <value>The message.</value>
		public string Message
		{
			get
			{
				// With no exception the message is empty rather than null. Otherwise it is the
				// message of the exception that GetRealException returns, not necessarily the
				// stored exception's own message.
				if (null == mException)
				{
					return string.Empty;
				}

				return mException.GetRealException().Message;
			}
		}

		/// <summary>
		/// Gets the <see cref="EventLink"/> that was traversed at the time the exception occurred.
		/// </summary>
		/// <value>The <see cref="EventLink"/>.</value>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public EventLink EventLink
		{
			get
			{
				return mEventLink;
			}
		}

		/// <summary>
		/// Gets the initiating object.
		/// </summary>
		/// <value>The initiating object.</value>
		[MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public object InitiatingObject
		{
			get
			{
				return mInitiatingObject;
			}
		}

		/// <summary>
		/// Gets or sets a value indicating whether the exception has been handled within a <see cref="CatchHost"/>.
		/// </summary>
		/// <value><c>true</c> if handled; otherwise, <c>false</c>.</value>
		public bool Handled
		{
			get
			{
				return mHandled;
			}

			set
			{
				mHandled = value;
			}
		}

        /// <summary>
        /// Indicates that the exception has been raised because it was handled inside of a catch block.
        /// </summary>
        [MemberVisibility(TypeManagement.MemberVisibilityLevel.Advanced)]
		public bool InExceptionHandler
		{
			get
			{
				return mInExceptionHandler;
			}

			set
			{
				mInExceptionHandler = value;
			}
		}
		
		/// <summary>
		/// Initializes a new instance of the <see cref="LinkExceptionEventArgs"/> class.
		/// </summary>
		/// <param name="eventLink"><see cref="EventLink"/> through which execution occured.</param>
		/// <param name="initiatingObject">Object that caused the transaction to occur. This is usually the first member to be invoked since the execution.</param>
		/// <param name="exception">The exception</param>
		public LinkExceptionEventArgs(EventLink eventLink, object initiatingObject, Exception exception, ExecutionEventArgs executionEventArgs)
		{
			// All four values are stored as given, without null checks.
			mException = exception;
			mEventLink = eventLink;
			mInitiatingObject = initiatingObject;
			mExecutionEventArgs = executionEventArgs;
		}
	}
}
