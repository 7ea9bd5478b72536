/*
 * Event data for a designer whose file was renamed, holding the old and new file names and the
 * ComponentIdentity of the design component it belongs to, all in readonly fields.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional event data when a Designer has been renamed.
	/// </summary>
	public class DesignerRenamedEventArgs : EventArgs
	{
		/// <summary>
		/// The filename of the Designer prior to the rename.
		/// </summary>
		public readonly string OldFileName;
		/// <summary>
		/// The FileName of the Designer after the rename.
		/// </summary>
		public readonly string NewFileName;

		/// <summary>
		/// The ComponentIdentity of the IDesignComponent that was renamed.
		/// </summary>
		public readonly ComponentIdentity UniqueId;

		/// <summary>
		/// Initialize a new instance of <see cref="DesignerRenamedEventArgs"/>.
		/// </summary>
		/// <param name="oldFileName">The old file name of the designer.</param>
		/// <param name="newFileName">The new file name of the designer.</param>
		/// <param name="uniqueId">The uniqueId of the component the designer belongs.</param>
		public DesignerRenamedEventArgs(string oldFileName, string newFileName, ComponentIdentity uniqueId)
		{
			// Values are stored exactly as passed; nothing checks that the names differ or are
			// non-null, so a handler comparing OldFileName with NewFileName must allow for nulls.
			OldFileName = oldFileName;
			NewFileName = newFileName;
			UniqueId = uniqueId;
		}
	}
}
