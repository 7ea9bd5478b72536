/*
 * Extends ToolboxBitmapAttribute to record either a type or a resource name. The type constructors
 * keep the type and leave ResourceName empty. The resource-name constructor gives the base
 * typeof(Component) and leaves Type null.
 */
using System;
using System.Drawing;

using System.ComponentModel;

namespace RaltaRix.Design
{
	/// <summary>
	/// Provides an attribute from RaltaRix component developers to indicated a connector  
	/// resource name and type for the toolbox bitmap.  Used locally by RaltaRix only.
	/// </summary>
	[AttributeUsage(AttributeTargets.All)]
	public class ToolboxItemBitmapAttribute : ToolboxBitmapAttribute
	{
		Type mType;
		string mResourceName = string.Empty;
		
		public ToolboxItemBitmapAttribute(Type type) : base(type)
		{
			mType = type;
		}

		public ToolboxItemBitmapAttribute(Type type, string name) : base(type, name)
		{
			mType = type;
		}

		/// <summary>
		/// Only this constructor sets ResourceName. Type stays null here.
		/// </summary>
		public ToolboxItemBitmapAttribute(string resourceName) : base(typeof(Component))
		{
			mResourceName = resourceName;
		}

		public Type Type
		{
			get{return this.mType;}
		}

		public string ResourceName
		{
			get{return this.mResourceName;}
		}
	}
}
