using System;

namespace Torrovio.RASL
{
	/// <summary>
	/// Raised when a RASL text cannot be turned into syntax: the message says what is wrong and
	/// <see cref="Index"/> is the position in the text where it was found (-1 when not known).
	/// </summary>
	public class SyntaxException : Exception
	{
		public SyntaxException(string message) : this(message, -1)
		{
		}

		public SyntaxException(string message, int index) : base(index < 0 ? message : $"{message} (at position {index})")
		{
			Index = index;
		}

		/// <summary>
		/// The position in the RASL text where the error was found, or -1.
		/// </summary>
		public int Index { get; }
	}
}
