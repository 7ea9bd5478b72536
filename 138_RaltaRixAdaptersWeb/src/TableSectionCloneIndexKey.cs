/*
 * Extends Key with a single integer Index, which is stored exactly as given with no range check.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Drawing.Imaging;
using System.Windows.Forms;
using RaltaRix.ComponentModel;
using RaltaRix.Design;


namespace RaltaRix.Adapters.Web
{
	/// <summary>
	/// The cloning key for ReadTableSection and WriteTableSection actions.
	/// </summary>
	public class TableSectionCloneIndexKey : Key
	{
		/// <summary>
		/// Starts at zero until Index is assigned.
		/// </summary>
		private int mIndex;

		/// <summary>
		/// Property: Index
		/// </summary>
		public int Index
		{
			[DebuggerStepThrough]
			get
			{
				return mIndex;
			}
			[DebuggerStepThrough]
			set
			{
				mIndex = value;
			}
		}
	}


}
