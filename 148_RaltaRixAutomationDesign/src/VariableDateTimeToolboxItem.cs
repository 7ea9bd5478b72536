/*
 * Toolbox entry for a DateTime automation variable, visible only where the designer filter matches
 * VariableToolboxItem.FILTER. On a drop, the base ToolboxItem creates the constructor's type.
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
	public class VariableDateTimeToolboxItem : ToolboxItem
	{
		/// <summary>
		/// Same text as VariableToolboxItem.DESCRIPTION, kept as a separate constant.
		/// </summary>
		private const string VariableDateTimeDescription = "Variable to be used on automations.";

		
		public VariableDateTimeToolboxItem()
			: base()
		{
		}

		public VariableDateTimeToolboxItem(Type dateTimeVariableType)
			: base(dateTimeVariableType)
		{				
			if (dateTimeVariableType == null)
				throw new ArgumentNullException("dateTimeVariableType");
			Bitmap = ImageHelper.GetSmallImageFromAttribute(dateTimeVariableType) as Bitmap;		
			// A fixed label, unlike VariableToolboxItem, which uses the type's name.
			DisplayName = "DateTime";
			Description = VariableDateTimeDescription;
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableDateTimeToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// Restores the item from toolbox storage; no type argument is involved here.
			Deserialize(info, context);
		}
	}
}
