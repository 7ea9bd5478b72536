/*
 * Event data for a name-validation request, holding the component to check and an Ignore flag;
 * both are writable, so handlers can swap the component or mark the request to be skipped.
 */
using System;
using System.ComponentModel;
using RaltaRix.Solution;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides additional information about a Name validation request.
	/// </summary>
	public class ValidateNameEventArgs : EventArgs
	{
		private IComponent mData;
		/// <summary>
		/// The <see cref="IComponent"/> being validated.
		/// </summary>
		public IComponent Component
		{
			get { return mData; }
			set { mData = value; }
		}

		/// <summary>
		/// Ignore starts false, so the name is validated unless a handler sets it.
		/// </summary>
		private bool mIgnore = false;
		/// <summary>
		/// Flag indicating whether the component name should be ignored.
		/// </summary>
		public bool Ignore
		{
			get { return mIgnore; }
			set { mIgnore = value; }
		}

	}
}
