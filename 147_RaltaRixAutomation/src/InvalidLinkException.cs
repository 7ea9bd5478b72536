using System;
using System.Security.Permissions;

namespace RaltaRix.Automation
{
	/// <summary>
	/// The exception that is thrown when there's a problem with the <see cref="Link"/> on a <see cref="LebelHost"/>
	/// </summary>
	/// <remarks>
	/// 	<para>
	/// 	This exception will be thrown if a Jump block doesn't have the associated label's block.  This can happen for a number of
	/// 	reasons.  The most common is the user puts the jump into the desingn form then copies only the jump.  The assoicaited label it's
	/// 	jumping to can't be put into th copy buffer to paste because the ConectorService will generate an error.
    /// 
	/// 	</para>
	/// </remarks>
	[Serializable()]
	public class InvalidLinkException : Torrovio.Exceptions.BaseApplicationException
	{
		/// <summary>
		/// LinkPartId reads 0 unless the two-argument constructor set it, so an id of 0 cannot be
		/// told apart from no id having been supplied.
		/// </summary>
		private int mLinkPartId;

		/// <summary>The link part id that is invalid.</summary>
		public int LinkPartId
		{
			get
			{
				return this.mLinkPartId;
			}
		}

		/// <summary>Default constructor.</summary>
		public InvalidLinkException()
		{                
		}

		/// <summary>Sets the message.</summary>
		public InvalidLinkException( string message )
			: base( message )
		{
		}

		/// <summary>Sets the message and link part id.</summary>
		public InvalidLinkException( string message, int linkPartId )
			: base( message )
		{
			// Only this constructor records which link part failed. The other two leave the id at
			// its default.
			this.mLinkPartId = linkPartId;
		}
	}
}
