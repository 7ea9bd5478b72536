/*
 * Generic toolbox entry for an automation variable of any type. It records the variable type and
 * shares one 16x16 icon across all instances. On a drop it creates a ConnectableVariable set to
 * that type, not an instance of the type itself.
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
	[ToolboxItemFilter(FILTER, ToolboxItemFilterType.Require)]	
	public class VariableToolboxItem : ToolboxItem
	{
		/// <summary>
		/// Stays null on the deserialization path; CreateComponentsCore then resolves it from the
		/// stored assembly and type names.
		/// </summary>
		private Type mVariableType = null;

		public const string DESCRIPTION = "Variable to be used on automations.";
		public const string FILTER = "RaltaRix.Automation.Automator";
		/// <summary>
		/// Static cache: the first constructor call that finds it null loads and scales the icon
		/// once.
		/// </summary>
		private static Bitmap mBitmap = null;

		public VariableToolboxItem(Type variableType)
			: base(variableType)
		{				
			if (variableType == null)
				throw new ArgumentNullException("variableType");
			mVariableType = variableType;
			if (mBitmap == null)
			{
				ToolboxBitmapAttribute attr = TypeDescriptor.GetAttributes(this)[typeof(ToolboxBitmapAttribute)] as ToolboxBitmapAttribute;
				if (attr != null)
				{
					mBitmap = attr.GetImage(typeof(VariableToolboxItem), false) as Bitmap;
					if (mBitmap != null)
					{
						// Any other size is rescaled; a 32x32 image, for example, becomes 16x16.
						if (mBitmap.Width != 16 || mBitmap.Height != 16)
							mBitmap = new Bitmap(mBitmap, new Size(16, 16));
					}
				}
			}
			Bitmap = mBitmap;
			DisplayName = variableType.Name;
			Description = DESCRIPTION;
			Company = RaltaRix.Utils.RuntimeHelper.GetAssemblyCompany(GetType().Assembly);					
			Filter = new object[]{new ToolboxItemFilterAttribute(FILTER, ToolboxItemFilterType.Require)};						
		}

		private VariableToolboxItem(SerializationInfo info, StreamingContext context)
		{
			Deserialize(info, context);
		}

		protected override IComponent[] CreateComponentsCore(IDesignerHost host)
		{
			// After deserialization the type is looked up through the host, with reloading of
			// assemblies allowed.
			if (mVariableType == null)
				mVariableType = GetType(host, this.AssemblyName, this.TypeName, true);
			ConnectableVariable variable = (ConnectableVariable)host.CreateComponent(typeof(ConnectableVariable));
			variable.VariableType = mVariableType;			
			return new IComponent[]{variable};
		}
	}
}
