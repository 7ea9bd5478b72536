/*
 * Carries whether every indicator group should be cleared or only the group whose id is given.
 */
using System;

namespace Torrovio.Core.Shared.Services
{
	/// <summary>
	/// ClearIndicator event arguments.
	/// </summary>
	public class ClearIndicatorEventArgs : EventArgs
	{
		/// <summary>
		/// The empty event argument.
		/// </summary>
		public static readonly ClearIndicatorEventArgs Empty = new ClearIndicatorEventArgs(false, null);

		/// <summary>
		/// The constructor.
		/// </summary>
		/// <param name="forceClear">When true all groups must be turned off, else only this session group is turned off.</param>
		/// <param name="sessionId">The id of this session.</param>
		public ClearIndicatorEventArgs(bool forceClear, string sessionId)
		{
			// The Empty instance clears only its group and has a null GroupId.
			ClearAll = forceClear;
			GroupId = sessionId;
		}


		/// <summary>
		/// When true all groups must be turned off, else only this session group is turned off.
		/// </summary>
		public bool ClearAll { get; }


		/// <summary>
		/// The id of this session.
		/// </summary>
		public string GroupId { get; }
	}
}
