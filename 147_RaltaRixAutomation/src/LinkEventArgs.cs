/*
 * Carries the BaseLink that an event concerns and rejects a null link at construction.
 */
using System;

using RaltaRix.Automation.Links;

namespace RaltaRix.Automation
{
	/// <summary>
	/// EventArgs for events concerning a link.
	/// </summary>
	public class LinkEventArgs : EventArgs
	{
		/// <summary>
		/// Gets the <see cref="BaseLink"/>.
		/// </summary>
		public BaseLink Link { get; }

		/// <summary>
		/// Initializes a new instance of the <see cref="LinkEventArgs"/> class.
		/// </summary>
		/// <param name="link"></param>
		public LinkEventArgs(BaseLink link)
		{
			Link = link ?? throw new ArgumentNullException("link");
		}
	}
}
