/*
 * Toolbox entry for a String automation variable, limited to designers matching
 * VariableToolboxItem.FILTER. The base ToolboxItem creates the type given to the constructor when
 * the item is dropped.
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
	public class VariableStringToolboxItem : ToolboxItem
	{
		/// <summary>
		/// Same text as VariableToolboxItem.DESCRIPTION, kept as a separate constant.
		/// </summary>
		private const string VariableStringDescription = "Variable to be used on automations.";

		
		public VariableStringToolboxItem()
			: base()
		{
		}

		public VariableStringToolboxItem(Type stringVariableType)
			: base(stringVariableType)
		{				
			if (stringVariableType == null)
				throw new ArgumentNullException("stringVariableType");
			// Null when the small-image attribute's image is not a Bitmap.
			Bitmap = ImageHelper.GetSmallImageFromAttribute(stringVariableType) as Bitmap;		
			DisplayName = "String";
			Description = VariableStringDescription;
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableStringToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// Needed because the class is Serializable; stored items come back through it.
			Deserialize(info, context);
		}
	}
}
