using System;
using Torrovio.Exceptions;

namespace RaltaRix.Design
{
	/// <summary>
	/// Indicates that an <see cref="IDesignComponent"/> failed to create properly.
	/// </summary>
	[Serializable]
	public class InvalidDesignComponentException : BaseApplicationException
	{

		/// <summary>
		/// Initialize a new instance of <see cref="InvalidDesignComponentException"/>.
		/// </summary>
		public InvalidDesignComponentException () : base ()
		{ }
		
		/// <summary>
		/// Initialize a new instance of <see cref="InvalidDesignComponentException"/>.
		/// </summary>
		/// <param name="msg">Exception message</param>
		public InvalidDesignComponentException (string msg) : base (msg)
		{ }
	}

}
