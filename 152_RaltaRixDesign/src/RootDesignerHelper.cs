/*
 * Breaks reference chains that a Windows Forms designer host leaves behind when a design surface
 * is unloaded, by reflecting into non-public fields of framework types. It first removes the
 * toolbox-info service from the host, disposes it and nulls its non-public instance fields. It
 * then walks the root designer's class hierarchy up to DocumentDesigner and clears the control
 * held by its command set and the designer site held by its frame. Each step checks for null, so a
 * type, service or field that is not found just skips that step.
 */
using System;
using System.Linq;
using System.Reflection;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace RaltaRix.Design
{
	/// <summary>
	/// Helpers and extensions for the design mode logic
	/// </summary>
	public static class RootDesignerHelper
	{
		/// <summary>
		/// Releases references held by the designer host's internal components and by the root document designer
		/// </summary>
		/// <param name="host">The root designer's host</param>
		public static void UnloadCleanup(IDesignerHost host)
		{
			if(host == null)
				throw new ArgumentNullException("host");

			// some references should be unloaded in internal components
			Type toolboxUser = Type.GetType("System.Drawing.Design.DesignerToolboxInfo, System.Drawing.Design, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a", false);
			// Type.GetType with throwOnError false returns null when the type cannot be loaded,
			// and the toolbox cleanup is then skipped entirely.
			if(toolboxUser != null)
			{
				object toolboxUserInstance = host.GetService(toolboxUser);
				if(toolboxUserInstance != null)
				{
					// removes stuff from toolbox
					((IServiceContainer)host).RemoveService(toolboxUser);

					if(toolboxUserInstance is IDisposable)
						((IDisposable)toolboxUserInstance).Dispose();

					// clear object references, just in case
					FieldInfo[] fields = toolboxUser.GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
					if(fields != null) foreach(FieldInfo field in fields)
							field.SetValue(toolboxUserInstance, null);
				}
			}

			// remove references from the document designer
			if(host.RootComponent != null)
			{
				// The `as` cast gives null when the root component's designer is not an
				// IRootDesigner, which skips the document-designer cleanup.
				IRootDesigner designer = host.GetDesigner(host.RootComponent) as IRootDesigner;
				if(designer != null)
				{
					Type documentDesignerType = designer.GetType();

					// The loop climbs from the concrete designer type so that subclasses of
					// DocumentDesigner are handled. Reaching object or null ends it without a
					// match.
					while(documentDesignerType != null && documentDesignerType != typeof(object) && documentDesignerType != typeof(DocumentDesigner))
						documentDesignerType = documentDesignerType.BaseType;

					if(documentDesignerType == typeof(DocumentDesigner))
					{
						// release ref to control on the "commandSet" field of the document designer
						FieldInfo fieldInfo = documentDesignerType.GetField("commandSet", BindingFlags.NonPublic | BindingFlags.Instance);
						if(fieldInfo != null)
						{
							object commandSet = fieldInfo.GetValue(designer);
							if(commandSet != null)
							{
								// The field is looked up on the command set's runtime type, since
								// that object's class is only known at run time.
								fieldInfo = commandSet.GetType().GetField("baseControl", BindingFlags.NonPublic | BindingFlags.Instance);
								if(fieldInfo != null)
									fieldInfo.SetValue(commandSet, null);
							}
						}

						// release ref to designer site on the "frame" field of the document designer
						fieldInfo = documentDesignerType.GetField("frame", BindingFlags.NonPublic | BindingFlags.Instance);
						if(fieldInfo != null)
						{
							object frame = fieldInfo.GetValue(designer);
							if(frame != null)
							{
								fieldInfo = frame.GetType().GetField("designerSite", BindingFlags.NonPublic | BindingFlags.Instance);
								if(fieldInfo != null)
									fieldInfo.SetValue(frame, null);
							}
						}
					}
				}
			}
		}
	}
}
