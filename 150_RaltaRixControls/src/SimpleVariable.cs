/*
 * Holds a single string as a component, so it can sit on a designer surface and be read or written
 * through Value.
 */
using System.ComponentModel;

namespace RaltaRix.Controls
{
	/// <summary>
	/// Provides a persistable string value.
	/// </summary>
    [ToolboxItem(false)]
	public class SimpleVariable:Component
	{
		private string mValue;
		#region Properties
		/// <summary>
		/// Gets or sets this variable's value.
		/// </summary>
		/// <value>The value.</value>
		public string Value
		{
			get { return mValue; }
			set { mValue=value; }
		}
		#endregion
	}
}
