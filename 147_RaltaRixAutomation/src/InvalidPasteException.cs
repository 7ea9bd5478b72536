using System;
using System.Security.Permissions;

namespace RaltaRix.Automation
{
	/// <summary>
	/// The exception that is thrown when there's a problem with pasting a <see cref="IConnectable"/> onto a designer.
	/// </summary>
	/// <remarks>
	/// 	<para>
	/// 	The <see cref="JumpHost"/> will throw this exception if we try to paste it onto a designer without the associated Jump.
	/// 
	/// 	</para>
	/// </remarks>
	public class InvalidPasteException : System.ApplicationException
	{
		/// <summary>Default constructor.</summary>
		public InvalidPasteException()
		{
		}

		/// <summary>Sets the message.</summary>
		public InvalidPasteException( string message )
			: base( message )
		{
		}
	}
}
