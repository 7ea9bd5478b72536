/*
 * Serializable application exception for a property whose value is null, carrying the component ID
 * and property name; only the three-argument constructor sets these, and the other constructors
 * leave both null.
 */
using System;
using RaltaRix.Design;
using Torrovio.Exceptions;

namespace RaltaRix.Automation.Debugging
{
	[Serializable]
	public class PropertyNullException : BaseApplicationException
	{
		public string PropertyName { get; }
		public string ComponentId { get; }

		public PropertyNullException()
		{
		}

		public PropertyNullException(string message) : base(message)
		{
		}

		public PropertyNullException(string message, string compId, string propertyName) : base(message)
		{
			ComponentId = compId;
			PropertyName = propertyName;
		}
	}
}
