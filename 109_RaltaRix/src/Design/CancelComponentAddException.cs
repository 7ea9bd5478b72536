/*
 * A BaseApplicationException subclass whose constructors only pass a message, and optionally an
 * inner exception, to the base.
 */
using System;
using Torrovio.Exceptions;

namespace RaltaRix.Design
{
	public class CancelComponentAddException : BaseApplicationException
	{
		public CancelComponentAddException(string message)
			: base(message)
		{
		}

		public CancelComponentAddException(string message, Exception innerException)
			: base(message, innerException)
		{
		}
	}
}
