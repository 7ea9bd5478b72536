/*
 * Toolbox entry for a Boolean automation variable, offered only in designers whose filter matches
 * VariableToolboxItem.FILTER. It defines no CreateComponentsCore, so dropping it creates the type
 * given to the constructor through the base ToolboxItem.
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
	public class VariableBooleanToolboxItem : ToolboxItem
	{
		private const string VariableBooleanDescription = "Variable to be used on automations.";

		
		public VariableBooleanToolboxItem()
			: base()
		{
		}

		public VariableBooleanToolboxItem(Type booleanVariableType)
			: base(booleanVariableType)
		{				
			if (booleanVariableType == null)
				throw new ArgumentNullException("booleanVariableType");
			// The icon comes from the variable type's small-image attribute; the as cast leaves
			// Bitmap null when that image is not a Bitmap.
			Bitmap = ImageHelper.GetSmallImageFromAttribute(booleanVariableType) as Bitmap;		
			DisplayName = "Boolean";
			Description = VariableBooleanDescription;
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableBooleanToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// Restores the stored properties when the toolbox reloads the item.
			Deserialize(info, context);
		}
	}
}
