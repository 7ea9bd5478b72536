/*
 * Supplies a ComponentConverter that rewrites the property descriptors of a control so that
 * selected properties are always serialized. For the DesignForm type these are Anchor, Dock,
 * TabIndex, TabStop and Enabled; for any other type they are Enabled and Visible. GetProperties
 * takes the base descriptors, and ChangeProperties picks the form path or the control path by the
 * type given at construction. Each path copies the collection one to one and replaces matching
 * entries with new descriptors whose DesignerSerializationVisibility is Visible. Conversion to and
 * from string is refused, and every other conversion is left to the base converter.
 */
namespace Torrovio.WinForms.Design
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Forms;
    using global::RaltaRix.Design;

    /// <summary>Represents a type converter for custom properties of a WinForm control.
    /// This converter replaces certain properties based on the control type,
    /// marking special properties (such as Dock, Anchor, TabIndex, etc.) with a designer serialization
    /// visibility attribute marked as visible. </summary>
    public class WinFormControlSpecialPropertiesConverter : ComponentConverter
    {
        /// <summary>
        /// The type passed at construction, not the runtime value, decides which rewrite path
        /// GetProperties uses.
        /// </summary>
        private readonly Type mType;

        /// <summary>Initializes a new instance of the WinFormControlSpecialPropertiesConverter class.</summary>
        /// <param name="type">Type</param>
        public WinFormControlSpecialPropertiesConverter(Type type) : base(type)
        {
            mType = type;
        }

        /// <summary>
        /// Determines whether custom properties are supported for the given context.
        /// </summary>
        /// <param name="context">The descriptor context to evaluate for property support.</param>
        /// <returns>true if custom properties are supported; otherwise false.</returns>
        public override bool GetPropertiesSupported(ITypeDescriptorContext? context)
        {
            // Always true, so property browsers ask GetProperties and show the rewritten
            // descriptors.
            return true;
        }

        /// <summary>
        /// Retrieves the custom property descriptors for the specified instance and context, applying any necessary transformations.
        /// </summary>
        /// <param name="context">The context for accessing type and property information.</param>
        /// <param name="value">The instance for which properties are retrieved.</param>
        /// <param name="attributes">Attributes used to filter the properties.</param>
        /// <returns>A collection of custom property descriptors, possibly replaced or modified based on the control type.</returns>
        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object? value, Attribute[]? attributes)
        {
            // The base descriptors, already filtered by the given attributes, are rewritten and
            // returned as a new collection.
            PropertyDescriptorCollection properties = base.GetProperties(context, value, attributes);
            return ChangeProperties(properties);
        }

        /// <summary>
        /// Determines whether conversion from the specified source type is supported.
        /// </summary>
        /// <param name="context">The descriptor context providing additional type context.</param>
        /// <param name="sourceType">The type of the object to convert from.</param>
        /// <returns>True if conversion from the provided source type is supported; otherwise, false.</returns>
        public override bool CanConvertFrom(ITypeDescriptorContext? context, Type sourceType)
        {
            // String is refused while other source types fall back to the base converter.
            if (sourceType == typeof(string))
            {
                return false;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Determines whether conversion to the specified source type is supported.
        /// </summary>
        /// <param name="context">The descriptor context for type conversion.</param>
        /// <param name="sourceType">The type to convert from.</param>
        /// <returns>True if conversion to the specified type is supported; otherwise, false.</returns>
        public override bool CanConvertTo(ITypeDescriptorContext? context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return false;
            }

            return base.CanConvertTo(context, sourceType);
        }

        private PropertyDescriptorCollection ChangeProperties(PropertyDescriptorCollection properties)
        {
            // Exact type equality is used, so a subclass of DesignForm takes the control path.
            PropertyDescriptor[] changedProperties = mType == typeof(DesignForm) ? ChangeFormProperties(properties) : ChangeControlProperties(properties);
            return new PropertyDescriptorCollection(changedProperties);
        }

        private PropertyDescriptor[] ChangeFormProperties(PropertyDescriptorCollection properties)
        {
            // The output array is as long as the input, and every case writes one entry, so the
            // array is always filled completely and keeps the input order.
            PropertyDescriptor[] propertyDescriptors = new PropertyDescriptor[properties.Count];
            int index = 0;
            foreach (PropertyDescriptor oldProperty in properties)
            {
                switch (oldProperty.Name)
                {
                    case nameof(Form.Anchor):
                    case nameof(Form.Dock):
                    case nameof(Form.TabIndex):
                    case nameof(Form.TabStop):
                        // Recreated on the type that declares the property, with all its other
                        // attributes carried over.
                        propertyDescriptors[index++] = CreateNewAttributes(oldProperty, oldProperty.ComponentType!);
                        break;
                    case nameof(Form.Enabled):
                        // Enabled is rebuilt against Control rather than against the declaring
                        // type.
                        propertyDescriptors[index++] = CreateNewAttributes(oldProperty, typeof(Control));
                        break;
                    default:
                        propertyDescriptors[index++] = oldProperty;
                        break;
                }
            }

            return propertyDescriptors;
        }

        private PropertyDescriptor CreateNewAttributes(PropertyDescriptor oldProperty, Type componentType)
        {
            // Any existing DesignerSerializationVisibility attribute is removed first so exactly
            // one remains; a property marked Hidden ends up marked Visible.
            var newAttribs = (from x in oldProperty.Attributes.OfType<Attribute>()
                              where x is not DesignerSerializationVisibilityAttribute
                              select x).ToList();
            newAttribs.Add(new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible));
            // CreateProperty gives a descriptor for the named property of the given component type
            // with the new attribute set.
            return TypeDescriptor.CreateProperty(componentType, oldProperty.Name, oldProperty.PropertyType, [.. newAttribs]);
        }

        private PropertyDescriptor[] ChangeControlProperties(PropertyDescriptorCollection properties)
        {
            PropertyDescriptor[] propertyDescriptors = new PropertyDescriptor[properties.Count];
            int index = 0;
            foreach (PropertyDescriptor oldProperty in properties)
            {
                PropertyDescriptor newProperty;
                switch (oldProperty.Name)
                {
                    case nameof(Control.Enabled):
                    case nameof(Control.Visible):
                        var newAttribs = (from x in oldProperty.Attributes.OfType<Attribute>()
                                          where x is not DesignerSerializationVisibilityAttribute
                                          select x).ToList();
                        newAttribs.Add(new DesignerSerializationVisibilityAttribute(DesignerSerializationVisibility.Visible));
                        // The same rewrite as CreateNewAttributes, built against Control for both
                        // Enabled and Visible.
                        newProperty = TypeDescriptor.CreateProperty(typeof(Control), oldProperty.Name, oldProperty.PropertyType, [.. newAttribs]);
                        propertyDescriptors[index++] = newProperty;
                        break;
                    default:
                        propertyDescriptors[index++] = oldProperty;
                        break;
                }
            }

            return propertyDescriptors;
        }
    }
}
