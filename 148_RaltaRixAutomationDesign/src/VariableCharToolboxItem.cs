/*
 * Toolbox entry for a Char automation variable. The Require filter hides it from designers that
 * don't match VariableToolboxItem.FILTER, and dropping it creates the constructor's type through
 * the base ToolboxItem.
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
	public class VariableCharToolboxItem : ToolboxItem
	{
		private const string VariableCharDescription = "Variable to be used on automations.";

		
		/// <summary>
		/// Leaves every property at its default; only the typed constructor fills them in.
		/// </summary>
		public VariableCharToolboxItem()
			: base()
		{
		}

		public VariableCharToolboxItem(Type charVariableType)
			: base(charVariableType)
		{				
			if (charVariableType == null)
				throw new ArgumentNullException("charVariableType");
			Bitmap = ImageHelper.GetSmallImageFromAttribute(charVariableType) as Bitmap;						
			DisplayName = "Char";
			Description = VariableCharDescription;
			// Company is read from this design assembly, not from the variable type's assembly.
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableCharToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// Needed because the class is Serializable; the toolbox rebuilds stored items through
			// it.
			Deserialize(info, context);
		}
	}
}
