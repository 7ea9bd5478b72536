/*
 * Type descriptor filter for ToolStrip components sited in build mode. It attaches to their
 * runtime type a DesignerSerializerAttribute copied from Control's, so serializer lookups on that
 * type find Control's serializer. Each type is handled once, and the returned providers are kept
 * so Dispose can remove them again. Events and properties pass through unchanged, and every filter
 * returns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using RaltaRix.Design;

namespace RaltaRix.Serialization.CodeDom
{
	public class CodeDomTypeDescriptorFilterService : ITypeDescriptorFilterService, IDisposable
	{
		/// <summary>
		/// Holds one provider per ToolStrip type that FilterAttributes has changed.
		/// </summary>
		private Dictionary<Type, TypeDescriptionProvider> mProviders = new Dictionary<Type, TypeDescriptionProvider>(2);

		bool ITypeDescriptorFilterService.FilterAttributes(IComponent component, IDictionary attributes)
		{
			if (component == null)
			{
				throw new ArgumentNullException("component");
			}
			if (component is ToolStrip && component.Site != null && ComponentSite.InBuildMode(component))
			{
				Type type = component.GetType();
				if (!this.mProviders.ContainsKey(type))
				{
					DesignerSerializerAttribute designerSerializerAttribute = TypeDescriptor.GetAttributes(typeof(Control))[typeof(DesignerSerializerAttribute)] as DesignerSerializerAttribute;
					// If Control has no such attribute, the type is left alone and not recorded,
					// so later calls try again.
					if (designerSerializerAttribute != null)
					{
						Attribute attrib = new DesignerSerializerAttribute(designerSerializerAttribute.SerializerTypeName, designerSerializerAttribute.SerializerBaseTypeName);
						TypeDescriptionProvider typeDescriptionProvider = TypeDescriptor.AddAttributes(type, new Attribute[]
						{
							attrib
						});
						this.mProviders.Add(type, typeDescriptionProvider);
					}
				}
			}
			return true;
		}

		bool ITypeDescriptorFilterService.FilterEvents(IComponent component, IDictionary events)
		{
			return true;
		}

		bool ITypeDescriptorFilterService.FilterProperties(IComponent component, IDictionary properties)
		{
			return true;
		}

		void IDisposable.Dispose()
		{
			// After Dispose the map is null, so a second Dispose does nothing.
			if (this.mProviders != null)
			{
				foreach (Type type in this.mProviders.Keys)
				{
					TypeDescriptionProvider provider = this.mProviders[type];
					if (provider != null)
					{
						TypeDescriptor.RemoveProvider(provider, type);
					}
				}
				this.mProviders.Clear();
				this.mProviders = null;
			}
		}
	}
}
