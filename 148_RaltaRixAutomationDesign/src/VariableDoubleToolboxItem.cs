/*
 * Toolbox entry for a Double automation variable, restricted by a Require filter to designers
 * matching VariableToolboxItem.FILTER. The base ToolboxItem creates the constructor's type on
 * drop.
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
	public class VariableDoubleToolboxItem : ToolboxItem
	{
		private const string VariableDoubleDescription = "Variable to be used on automations.";

		
		/// <summary>
		/// Leaves properties at their defaults until they are deserialized or set.
		/// </summary>
		public VariableDoubleToolboxItem()
			: base()
		{
		}

		public VariableDoubleToolboxItem(Type doubleVariableType)
			: base(doubleVariableType)
		{				
			if (doubleVariableType == null)
				throw new ArgumentNullException("doubleVariableType");
			// Null when the attribute's image is not a Bitmap.
			Bitmap = ImageHelper.GetSmallImageFromAttribute(doubleVariableType) as Bitmap;	
			DisplayName = "Double";
			Description = VariableDoubleDescription;
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableDoubleToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// The Serializable item is rebuilt through this constructor from toolbox storage.
			Deserialize(info, context);
		}
	}
}
