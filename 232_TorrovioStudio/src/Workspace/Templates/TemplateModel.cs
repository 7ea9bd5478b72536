using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Torrovio.Studio.Workspace.Templates
{
	/// <summary>
	/// Information about the template.
	/// </summary>
	[DebuggerDisplay("{Name,nq}, {Type}, Count = {Items.Count}")]
	public class TemplateModel
	{
		/// <summary>
		/// Unique identifier for the template
		/// </summary>
		public string Id { get; set; }

		/// <summary>
		/// Content type for default template
		/// </summary>
		public TemplateType Type { get; set; }

		/// <summary>
		/// The name of the template
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// Name of the operating system this template is designed for
		/// </summary>
		public string TargetName { get; set; }

		/// <summary>
		/// A description of the template.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Default project template
		/// </summary>
		public bool Default { get; set; }

		/// <summary>
		/// Version of the template
		/// </summary>
		public string Version { get; set; } = "1.0";

		/// <summary>
		/// The folder containing the template
		/// </summary>
		public string Path { get; internal set; }

		/// <summary>
		/// The items that are part of the template. Use this property if there are multiple items in the template.
		/// </summary>
		public List<TemplateItemModel> Items { get; } = new List<TemplateItemModel>();

		/// <summary>
		/// Gets a list of the secondary items.
		/// </summary>
		/// <remarks>Main items are excluded even though they are in the list</remarks>
		public List<TemplateItemModel> SecondaryItems { get { return Items.Where(i => !i.Main).ToList(); } }

		/// <summary>
		/// The main item that is part of the template. If no item is marked as main and the template
		/// contains exactly one item, that item is the main item.
		/// </summary>
		public TemplateItemModel MainItem
		{
			get
			{
				// Returns the first item flagged as main; when several items carry the flag, the
				// later ones are treated as main only by SecondaryItems, which drops them.
				TemplateItemModel mainItem = Items.FirstOrDefault(i => (i.Main));

				// if the main item is not assigned the first item should be the main item.
				if (mainItem == null && Items.Count == 1)
				{
					// Fallback applies only to a single-item template; with two or more unflagged
					// items the result is null, so callers must handle a missing main item.
					mainItem = Items[0];
				}
				// Null for an empty Items list or when several items exist and none is flagged.
				return mainItem;
			}
		}

		/// <summary>
		/// Ignore this property when serializing json
		/// </summary>
		public bool ShouldSerializePath() { return false; }
	}

	/// <summary>
	/// Represents a property descriptor of <see cref="TemplateObject"/>.
	/// </summary>
	public class TemplateObjectPropertyDescriptor : PropertyDescriptor
	{
		/// <summary>
		/// Wrapped descriptor; only its name, component type and property type are used, while
		/// values go through the TemplateObject indexer.
		/// </summary>
		private readonly PropertyDescriptor mPropertyDescriptor;

		/// <summary>
		/// Initializes a new instance of <see cref="TemplateObjectPropertyDescriptor"/>.
		/// </summary>
		/// <param name="pd">the corresponding property of the PropertyDescriptor.</param>
		/// <param name="attributes">the attributes of the corresponding property.</param>
		public TemplateObjectPropertyDescriptor(PropertyDescriptor pd, AttributeCollection attributes)
			: base(pd.Name, Enumerable.Cast<Attribute>(attributes).ToArray())
		{
			// The base constructor already copied the attributes passed in, so the wrapped
			// descriptor's own attributes are not used after this point.
			mPropertyDescriptor = pd;
		}

		/// <summary>
		/// Gets the <see cref="Type"/> of the component this property is bound to.
		/// </summary>
		public override Type ComponentType
		{
			get
			{
				return mPropertyDescriptor.ComponentType;
			}
		}

		/// <summary>
		/// The <see cref="Type"/> of the property.
		/// </summary>
		public override Type PropertyType
		{
			get
			{
				return mPropertyDescriptor.PropertyType;
			}
		}

		/// <summary>
		/// Indicates whether reset <see cref="GetValue"/> restores the default value.
		/// </summary>
		/// <param name="component">The component that has the property.</param>
		/// <returns><c>True</c> if reset <see cref="GetValue"/> restores the default value; otherwise, false.</returns>
		public override bool CanResetValue(object component)
		{
			// Reset is always offered, even for properties without a declared default, because
			// ResetValue falls back to the type default.
			return true;
		}

		/// <summary>
		/// Returns whether value of this property can be persisted.
		/// </summary>
		public override bool IsReadOnly
		{
			// Always writable regardless of the wrapped descriptor, since values are stored
			// through the TemplateObject indexer rather than the original property.
			get { return false; }
		}

		/// <summary>
		/// Gets the value of the property.
		/// </summary>
		/// <param name="component">the component that has the property.</param>
		/// <returns>the current value of the property object.</returns>
		public override object GetValue(object component)
		{
			// Throws InvalidCastException if the grid binds this descriptor to anything other than
			// a TemplateObject; the value is looked up by the wrapped property's name.
			return ((TemplateObject)component)[mPropertyDescriptor.Name];
		}

		/// <summary>
		/// Restore the value of the property to its default value.
		/// </summary>
		/// <param name="component">the component that has the property.</param>
		public override void ResetValue(object component)
		{
			((TemplateObject)component)[mPropertyDescriptor.Name] = GetDefaultValue(mPropertyDescriptor.PropertyType);
		}

		/// <summary>
		/// Sets the value of the property.
		/// </summary>
		/// <param name="component">the component that has the property.</param>
		/// <param name="value">the new value of the property.</param>
		public override void SetValue(object component, object value)
		{
			((TemplateObject)component)[mPropertyDescriptor.Name] = value;
		}

		/// <summary>
		/// Indicates whether to value of this property needs to be persisted. In other words it indicates whether the state
		/// of this property should be persisted as part of serialization.
		/// </summary>
		/// <param name="component">the component that has the property.</param>
		/// <returns><c>True</c> if the property should be persisted; Otherwise <c>False</c>.</returns>
		public override bool ShouldSerializeValue(object component)
		{
			// Always persisted, so a grid never shows these values as matching a default.
			return true;
		}

		/// <summary>
		/// Returns a default value of the provided type.
		/// The default value is value returned by an object of the type pointed out by the input parameter when it
		/// is instantiated with a parameterless constructor.
		/// </summary>
		/// <param name="t">The type of which the default value is wanted.</param>
		/// <returns>the default value of that type or null if there is no default value for the type.</returns>
		private object GetDefaultValue(Type t)
		{
			// Value types get their zeroed instance, for example 0 for int and false for bool;
			// reference types, including string, reset to null.
			if (t.IsValueType)
			{
				return Activator.CreateInstance(t);
			}
			return null;
		}

		/// <summary>
		/// Changes the visibility of the property.
		/// This method updates the AttributeArray property of the PropertyDescriptor associated with this object.
		/// </summary>
		/// <param name="value">A bool value indicating whether the changed property will be visible or not in the UI.</param>
		public void SetVisibility(bool value)
		{
			// Takes a copy of the attributes so the Browsable attribute can be replaced rather
			// than duplicated.
			List<Attribute> atts = AttributeArray.ToList();
			// Only one Browsable attribute may remain, otherwise the grid could read the old
			// visibility.
			atts.RemoveAll(attr => attr is System.ComponentModel.BrowsableAttribute);
			atts.Add(new System.ComponentModel.BrowsableAttribute(value));
			// Assigning AttributeArray replaces the descriptor's attribute set, so the grid sees
			// the change the next time it reads the attributes.
			AttributeArray = atts.ToArray();
		}
	}

	/// <summary>
	/// Represents an argument definition.
	/// </summary>
	[DebuggerDisplay("{Name,nq}")]
	public class TemplateParameter
	{
		/// <summary>
		/// The unique name of the argument that will be part of the argument string.
		/// The name cannot contain spaces.
		/// </summary>
		public string Name { get; set; }

		/// <summary>
		/// A description of the argument.
		/// </summary>
		public string Description { get; set; }

		/// <summary>
		/// Defines the type of the UI element used for entering the value for the argument.
		/// If not specified the type will be 'String' which means that a textbox will be used.
		///	Valid values are "String", "Path", "Boolean".
		/// </summary>
		public string Type { get; set; }

		/// <summary>
		/// If type is set to 'Path' the file dialog used for selecting the directory will be of type 'File open dialog'
		/// The default value is false which means that the dialog will be a 'Folder selection' dialog.
		/// </summary>
		public bool FileOpenDialog { get; set; }

		/// <summary>
		/// Defines if the property value is required or not.
		/// </summary>
		[DefaultValue(true)]
		public bool Required { get; set; } = true;

		/// <summary>
		/// Defines if the property should be shown in the UI or not.
		/// </summary>
		[DefaultValue(true)]
		public bool Visible { get; set; } = true;

		/// <summary>
		/// The value of the argument. If this value is specified, no input controls will be shown for this argument in the UI.
		/// </summary>
		public string Value { get; set; }

		/// <summary>
		/// If the type is a 'Path" it is possible to specify a file filter.
		/// </summary>
		public string[] FileFilters { get; set; }

		/// <summary>
		/// If property value change should trigger a refresh of global model
		/// or not.
		/// C# scripts will have to be re-executed
		/// </summary>
		public bool Refresh { get; set; }
	}
}
