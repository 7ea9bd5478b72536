/*
 * Toolbox item that switches on AutoSize for the control it creates when it is dropped on a design
 * surface. Creation goes through the base ToolboxItem. Only the first created component is
 * changed, and only if it is a Control, so other components and null or empty results pass through
 * unchanged.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Torrovio.Toolbox.Services
{
	/// <summary>
	/// Inherit the AutoSize property from <see cref="ToolboxItem"/>.
	/// </summary>
	[Serializable ( )]
	[ExcludeFromCodeCoverage]
	public class AutoSizeToolboxItem : ToolboxItem
	{
		#region constructors and destructors

		public AutoSizeToolboxItem ( ) : base ( )
		{
		}

		public AutoSizeToolboxItem ( Type toolType ) : base ( toolType )
		{
		}

		/// <summary>
		/// Serialization constructor for this [Serializable] type; it rebuilds the item's state
		/// from the stored info through Deserialize.
		/// </summary>
		private AutoSizeToolboxItem ( SerializationInfo info,
									  StreamingContext context )
		{
			Deserialize ( info, context );
		}

		#endregion

		#region methods

		protected override System.ComponentModel.IComponent[] CreateComponentsCore ( System.ComponentModel.Design.IDesignerHost host )
		{
			var components = base.CreateComponentsCore( host );
			if ((components != null) && (components.Length > 0)) {
				if (components[0] is Control) (components[0] as Control).AutoSize = true;
			}
			return components;
		}

		#endregion
	}
}
