/*
 * Adapts one diagnostic into flat, read-only values for a data grid: identifier, category,
 * severity text, message, help link, and a one-based line and column. Every value is read from the
 * wrapped diagnostic each time it is asked for, except line and column, which are computed from
 * its location once and then cached.
 */
using System;
using Torrovio.Scripting.Services;

namespace Torrovio.Scripting.Design.Models
{
	/// <summary>
	/// This class wraps a <see cref="IDiagnosticInfo"/> instance and provides
	/// properties that can be bound to by a Data Grid (e.g. Line, Column, Message).
	/// </summary>
	public class ErrorMessage
	{
		/// <summary>
		/// Required. The constructor rejects null, so no getter needs to check it.
		/// </summary>
		private readonly IDiagnosticInfo mDiagnosticInfo;
		/// <summary>
		/// -1 means "not yet computed". Once set, the value is at least 1, so the getter's check is
		/// false from then on and the location is read only once. The same holds for mColumnNumber.
		/// </summary>
		private int mLineNumber = -1;
		private int mColumnNumber = -1;

		public ErrorMessage(IDiagnosticInfo diagnosticInfo)
		{
			mDiagnosticInfo = diagnosticInfo ?? throw new ArgumentNullException("diagnosticInfo");
		}

		/// <summary>
		/// Gets the diagnostic identifier (e.g. CS0103).
		/// </summary>
		public string Id
		{
			get { return mDiagnosticInfo.Id; }
		}

		/// <summary>
		/// Gets the category of the diagnostic (can be null).
		/// </summary>
		public string Category
		{
         // Will return null if is no descriptor
			get { return mDiagnosticInfo.Descriptor?.Category; }
		}

		/// <summary>
		/// Gets the severity of the diagnostic in string format.
		/// </summary>
		public string Severity
		{
			get { return mDiagnosticInfo.Severity.ToString(); }
		}

		/// <summary>
		/// Gets the detailed message of the diagnostic.
		/// </summary>
		public string Details
		{
			get { return mDiagnosticInfo.Message; }
		}

		/// <summary>
		/// Gets the line number within the source file (using an assumed offset of 1, i.e. not zero-index based).
		/// </summary>
		public int LineNumber
		{
			get
			{
				if (mLineNumber < 0)
					mLineNumber = mDiagnosticInfo.Location.GetLineSpan().Span.Start.Line + 1;

				return mLineNumber;
			}
		}

		/// <summary>
		/// Gets the column number within the source file (using an assumed offset of 1, i.e. not zero-index based).
		/// </summary>
		public int ColumnNumber
		{
			get
			{
				if (mColumnNumber < 0)
					mColumnNumber = mDiagnosticInfo.Location.GetLineSpan().Span.Start.Character + 1;

				return mColumnNumber;
			}
		}
      
		/// <summary>
		/// Gets the URI to provide help for this diagnostic (could be null).
		/// </summary>
		public string HelpUri
		{
			get { return mDiagnosticInfo.HelpUri; }
		}
	}
}
