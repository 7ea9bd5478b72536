/*
 * Toolbox entry for an integer automation variable, offered only in designers matching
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
	public class VariableIntegerToolboxItem : ToolboxItem
	{
		private const string VariableIntegerDescription = "Variable to be used on automations.";

		
		public VariableIntegerToolboxItem()
			: base()
		{
		}

		public VariableIntegerToolboxItem(Type intVariableType)
			: base(intVariableType)
		{				
			if (intVariableType == null)
				throw new ArgumentNullException("intVariableType");
			Bitmap = ImageHelper.GetSmallImageFromAttribute(intVariableType) as Bitmap;	
			// Labelled with the runtime name Int32 rather than with the class's own word Integer.
			DisplayName = "Int32";
			Description = VariableIntegerDescription;
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			// The instance Filter repeats the class attribute, so the item itself carries the
			// requirement.
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableIntegerToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// Rebuilds the Serializable item from toolbox storage.
			Deserialize(info, context);
		}
	}
}
