/*
 * Toolbox entry for a rich-text automation variable, shown only in designers whose filter matches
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
	public class VariableRichTextToolboxItem : ToolboxItem
	{
		private const string VariableRichTextDescription = "Variable to be used on automations.";

		
		/// <summary>
		/// Leaves every property at its default; only the typed constructor fills them in.
		/// </summary>
		public VariableRichTextToolboxItem()
			: base()
		{
		}

		public VariableRichTextToolboxItem(Type richTextType)
			: base(richTextType)
		{				
			if (richTextType == null)
				throw new ArgumentNullException("richTextType");
			// The icon comes from the type's small-image attribute; the as cast yields null for a
			// non-Bitmap image.
			Bitmap = ImageHelper.GetSmallImageFromAttribute(richTextType) as Bitmap;		
			DisplayName = "RichText";
			Description = VariableRichTextDescription;
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			Filter = new object[]{new ToolboxItemFilterAttribute(VariableToolboxItem.FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableRichTextToolboxItem(SerializationInfo info, StreamingContext context)
		{
			// Restores the stored properties when the toolbox reloads the item.
			Deserialize(info, context);
		}
	}
}
