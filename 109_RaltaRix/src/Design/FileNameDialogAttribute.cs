/*
 * Marks a property whose value should be picked with a design-time open-file dialog, carrying the
 * dialog's caption, its file filter and a FileMustExist flag; it is not inherited and may appear
 * once per property.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// Specifies that the design-time OpenFileDialog should be used to obtain the filename for
	/// the property.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	public class FileNameDialogAttribute : Attribute
	{
		/// <summary>
		/// Defaults to true, so an existing file is required unless the attribute sets
		/// FileMustExist = false as a named argument.
		/// </summary>
		private bool mFileMustExist = true;
		/// <summary>
		/// Flag indicating whether the file must exist.
		/// </summary>
		public bool FileMustExist
		{
			get { return mFileMustExist; }
			set { mFileMustExist = value; }
		}

		/// <summary>
		/// The caption of the file dialog.
		/// </summary>
		public readonly string Caption;
		/// <summary>
		/// The file filter of the file dialog.
		/// </summary>
		public readonly string Filter;
		
		/// <summary>
		/// Initialize a new instance of <see cref="FileNameDialogAttribute"/>.
		/// </summary>
		/// <param name="filter">The file filter for the file name.</param>
		public FileNameDialogAttribute(string filter)
			: this(null, filter)
		{

		}

		/// <summary>
		/// Initialize a new instance of <see cref="FileNameDialogAttribute"/>.
		/// </summary>
		/// <param name="caption">The caption for the dialog.</param>
		/// <param name="filter">The file filter for the file name.</param>
		public FileNameDialogAttribute (string caption, string filter) 
		{
			// The filter-only constructor passes null here, so Caption is null when only a filter
			// is given.
			Caption = caption;
			Filter = filter;
		}
	}
}
