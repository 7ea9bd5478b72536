/*
 * Immutable pair of a CLR type and the name shown for it, converted by ParamTypeConverter for the
 * editable type label.
 */
using System;
using System.ComponentModel;

namespace RaltaRix.Automation.Design.ConnectionBlocks
{
	/// <summary>
	/// Represents a .NET parameter type.
	/// </summary>
	[TypeConverter(typeof(ParamTypeConverter))]
	public class ParamType
	{
		private Type mType;
		private string mDisplayName;
		
		///<summary>
		/// Initializes an instance of the <see cref="ParamType" />.
		///</summary>
		///<param name="type"></param>
		///<param name="displayName"></param>
		public ParamType(Type type, string displayName)
		{
			// Neither argument is checked, so Type or DisplayName may be null.
			this.mType = type;
			this.mDisplayName = displayName;
		}
		
		/// <summary>
		/// Gets the <see cref="Type" />.
		/// </summary>
		public Type Type
		{
			get { return mType; }
		}

		/// <summary>
		/// Gets the <see cref="Type" />'s display name property.
		/// </summary>
		public string DisplayName
		{
			get { return mDisplayName; }
		}

		/// <summary>
		/// Returns the display name of the type.
		/// </summary>
		/// <returns></returns>
		public override string ToString()
		{
			// A ParamType turned into text shows only its display name.
			return DisplayName;
		}
	}
}
