/*
 * Designer serialization manager that also acts as its own type descriptor filter, hiding
 * properties marked CodeDomSerializable(false) from code generation. During each session it
 * exposes FilteredProperties through PropertyProvider. When the session closes, it traces every
 * recorded error as a build warning before the base teardown and then drops the provider.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Windows.Forms;
using System.Collections.Generic;
using RaltaRix.Diagnostics;

namespace RaltaRix.Serialization.CodeDom
{
	public class CodeDomSerializationManager : DesignerSerializationManager, ITypeDescriptorFilterService
	{
		public CodeDomSerializationManager()
		{
		}

		public CodeDomSerializationManager(IServiceProvider provider) : base(provider)
		{
		}

		public ITypeDescriptorFilterService FilteredProperties { 
			get {
				return this;
			}
		}
		
		protected override void OnSessionCreated(EventArgs e)
		{
			// Assigned before the base raises SessionCreated, so handlers already see the
			// provider.
			this.PropertyProvider = this;
			base.OnSessionCreated(e);
		}

		protected override void OnSessionDisposed(EventArgs e)
		{
			if (this.Errors != null)
			{
				foreach (var error in this.Errors)
				{
					if (error != null)
					{
						RaltaRix.Diagnostics.Diagnostic.TraceWarning(TraceCategory.BUILD, "Code generation error: " + (error == null ? null : error.ToString()));
					}
				}
			}
			base.OnSessionDisposed(e);
			this.PropertyProvider = null;
		}
		
		protected override object GetService(Type serviceType)
		{
			object result = base.GetService(serviceType);
			return result;
		}

		protected override Type GetType(string typeName)
		{
			Type result = base.GetType(typeName);
			return result;
		}
		
		bool ITypeDescriptorFilterService.FilterAttributes(IComponent component, IDictionary attributes)
		{
			// The result tells TypeDescriptor whether the filtered set may be cached; caching is
			// allowed only for a non-null component.
			return component != null;
		}

		bool ITypeDescriptorFilterService.FilterEvents(IComponent component, IDictionary events)
		{
			return component != null;
		}

		bool ITypeDescriptorFilterService.FilterProperties(IComponent component, IDictionary properties)
		{
			if (properties != null && properties.Count > 0)
			{
				List<string> toRemove = null;
				foreach (DictionaryEntry entry in properties)
				{
					PropertyDescriptor propertyDescriptor = entry.Value as PropertyDescriptor;
					// A property is removed only when it would otherwise be serialized and also
					// carries CodeDomSerializable(false). Otherwise serialized means not Hidden,
					// and either writable or Content. A read-only property with Visible
					// serialization is left alone even when marked No.
					if (propertyDescriptor != null && propertyDescriptor.SerializationVisibility != DesignerSerializationVisibility.Hidden && (!propertyDescriptor.IsReadOnly || propertyDescriptor.SerializationVisibility == DesignerSerializationVisibility.Content) && propertyDescriptor.Attributes.Contains(CodeDomSerializableAttribute.No))
					{
						if (toRemove == null)
						{
							toRemove = new List<string>(4);
						}
						if (!toRemove.Contains(propertyDescriptor.Name))
						{
							toRemove.Add(propertyDescriptor.Name);
						}
					}
				}
				// Names are removed only after enumeration ends, because changing the dictionary
				// while enumerating it would throw.
				if (toRemove != null && toRemove.Count > 0)
				{
					foreach (string propertyName in toRemove)
					{
						properties.Remove(propertyName);
					}
				}
			}
			return component != null;
		}
	}
}
