/*
 * Attaches a name to its target. Without an AttributeUsage it fits any target. The name is stored
 * as given, so null replaces the empty default.
 */
using System;

namespace RaltaRix.Design
{
	/// <summary>
	/// This class provides an attribute for connectable objects to provide a toolbox name.
	/// </summary>
	public class ToolboxItemNameAttribute : Attribute
	{
        string mName = string.Empty;

		public ToolboxItemNameAttribute(string name)
		{
            mName = name;
		}

        public string Name
        {
            get { return this.mName; }
        }
    }
}
