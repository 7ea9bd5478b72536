/*
 * Toolbox entry for a Decimal automation variable, shown only in designers matching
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
	public class VariableDecimalToolboxItem : ToolboxItem
	{
		private const string VariableDecimalDescription = "Variable to be used on automations.";

		
		public VariableDecimalToolboxItem()
			: base()
		{
		}

		public VariableDecimalToolboxItem(Type decimalVariableType)
			: base(decimalVariableType)
		{				
			// The null check runs only after base(...) has already been called with the same
			// argument.
			if (decimalVariableType == null)
				throw new ArgumentNullException("decimalVariableType");
			// The icon comes from the type's small-image attribute and is null if that image is
			// not a Bitmap.
			Bitmap = ImageHelper.GetSmallImageFromAttribute(decimalVariableType) as Bitmap;	
			DisplayName = "Decimal";
			Description = VariableDecimalDescription;
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableDecimalToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// Restores the stored properties when the toolbox reloads the item.
			Deserialize(info, context);
		}
	}
}
