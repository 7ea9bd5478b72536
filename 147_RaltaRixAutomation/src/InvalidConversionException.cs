using System;
using RaltaRix.Serialization;

namespace RaltaRix.Automation
{
	/// <summary>
	/// Represents a type conversion combination that is invalid.
	/// </summary>
	[Serializable]
    public class InvalidConversionException : Torrovio.Exceptions.BaseApplicationException
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RaltaRix.Automation.InvalidConversionException"/> class.
		/// </summary>
		public InvalidConversionException() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="RaltaRix.Automation.InvalidConversionException"/> class with a specified error message.
		/// </summary>
		/// <param name="msg"></param>
		public InvalidConversionException(string msg) : base(msg) { }
	}
}
