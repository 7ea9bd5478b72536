/*
 * Toolbox entry for a Color automation variable, limited to designers matching
 * VariableToolboxItem.FILTER. Dropping it creates the type given to the constructor through the
 * base ToolboxItem.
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
	public class VariableColorToolboxItem : ToolboxItem
	{
		private const string VariableColorDescription = "Variable to be used on automations.";

		
		public VariableColorToolboxItem()
			: base()
		{
		}

		public VariableColorToolboxItem(Type colorVariableType)
			: base(colorVariableType)
		{				
			if (colorVariableType == null)
				throw new ArgumentNullException("colorVariableType");
			// An image from the type's attribute that is not a Bitmap leaves Bitmap null.
			Bitmap = ImageHelper.GetSmallImageFromAttribute(colorVariableType) as Bitmap;		
			DisplayName = "Color";
			Description = VariableColorDescription;
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			// The instance Filter repeats the class attribute, so the item itself carries the
			// requirement.
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableColorToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// On this path the properties come back from the stored data, not from a type.
			Deserialize(info, context);
		}
	}
}
