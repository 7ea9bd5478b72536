/*
 * Toolbox entry for a Font automation variable, available only in designers whose filter matches
 * VariableToolboxItem.FILTER. Dropping it creates the constructor's type through the base
 * ToolboxItem.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using RaltaRix;
using RaltaRix.Design;

namespace RaltaRix.Automation.Design
{
	[Serializable]
	[ToolboxBitmap(typeof(VariableToolboxItem), "VariableToolboxItem.ico")]
	[ToolboxItemFilter(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)]	
	public class VariableFontToolboxItem : ToolboxItem
	{
		private const string VariableFontDescription = "Variable to be used on automations.";

		
		public VariableFontToolboxItem()
			: base()
		{
		}

		public VariableFontToolboxItem(Type fontVariableType)
			: base(fontVariableType)
		{				
			if (fontVariableType == null)
				throw new ArgumentNullException("fontVariableType");
			// The icon is taken from the variable type's small-image attribute and is null if that
			// image is not a Bitmap.
			Bitmap = ImageHelper.GetSmallImageFromAttribute(fontVariableType) as Bitmap;					
			DisplayName = "Font";
			Description = VariableFontDescription;
			// Company comes from this design assembly, whatever assembly the variable type lives
			// in.
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableFontToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// Restores the item's stored properties on reload.
			Deserialize(info, context);
		}
	}
}
