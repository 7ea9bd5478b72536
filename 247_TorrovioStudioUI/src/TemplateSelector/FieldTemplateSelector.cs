/*
 * Picks the data template for each property row in a property grid by running a fixed sequence of
 * checks on the row's PropertyDefinition and PropertyDescriptor. The first check that matches
 * wins, so a sensitive bool, for example, gets the sensitive template rather than the boolean one.
 * Templates are fetched by key through ResourceCache. The base selector, which returns null,
 * handles rows without a descriptor, rows with an unusable editor and leftover value types.
 * Derived selectors can change the UI editor key and the custom-editor test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Reflection;
using Torrovio.Studio.UI.Utils;

namespace Torrovio.Studio.UI.TemplateSelector
{
    using Torrovio.Core.Shared.Extensions;
    using Torrovio.Studio.UI.Controls;
    using Telerik.Windows.Controls.Data.PropertyGrid;

    /// <summary>
    /// Represents the template selector for picking data template for property fields inside property grid.
    /// </summary>
    public class FieldTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// The UI editor data template
        /// </summary>
        protected virtual string UIEditorDataTemplate => "UIEditorDataTemplate";

        /// <summary>
        /// Returns the manually defined data template for given item
        /// </summary>
        /// <param name="item">The current property field view model.</param>
        /// <param name="container">The template container.</param>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // Any item other than a PropertyDefinition throws, so this selector fits only property
            // grid fields.
            PropertyDefinition propertyDefinition = item as PropertyDefinition;
            if (propertyDefinition == null)
            {
                throw new System.InvalidCastException($"Cannot cast argument '{nameof(item)}' to {typeof(PropertyDefinition)} type.");
            }

            PropertyDescriptor propertyDescriptor = propertyDefinition.PropertyDescriptor;
            if (propertyDescriptor == null)
            {
                return base.SelectTemplate(item, container);
            }

            // The owning grid supplies the AllowReadOnlyDefinition flag. It is found only through
            // a PropertyGridField container whose parent is a TelerikPropertyGrid; anything else
            // throws.
            TelerikPropertyGrid propertyGrid = null;
            // Standart container object is PropertyGridField.
            PropertyGridField propertyGridField = container as PropertyGridField;
            if (propertyGridField != null)
            {
                propertyGrid = propertyGridField.ParentPropertyGrid as TelerikPropertyGrid;
            }

            if (propertyGrid == null)
            {
                throw new ArgumentNullException("No valid property grid is found for argument container");
            }

            //  Data template for the property with Sensitive attribute.
            if (SensitiveDataHelper.IsSensitive(propertyDescriptor))
            {
                // Checked before read-only mode, so sensitive values are masked even on a
                // read-only grid.
                return ResourceCache.GetResource("SensitiveFieldDataTemplate") as DataTemplate;
            }

            //  Default data template for the property fields.
            if (propertyGrid.AllowReadOnlyDefinition)
            {
                // On a read-only grid every remaining property is shown as plain text, and none of
                // the type-specific checks below run.
                return ResourceCache.GetResource("TextBlockDataTemplate") as DataTemplate;
            }

            //  Data template for the boolean field.
            if (propertyDescriptor.PropertyType == typeof(System.Boolean))
            {
                return ResourceCache.GetResource("BooleanDataTemplate") as DataTemplate;
            }
            //  Data template for the char field.
            if (propertyDescriptor.PropertyType == typeof(System.Char))
            {
                return ResourceCache.GetResource("TextBoxDataTemplate") as DataTemplate;
            }
            //  Data template for the DateTime field.
            if (propertyDescriptor.PropertyType == typeof(DateTime))
            {
                return ResourceCache.GetResource("DateTimeDataTemplate") as DataTemplate;
            }

            // The type is a reference type (not a value type) but the PropertyDescriptor object has a valid EditorAttribute
            // for which the EditorBaseType is not available in the current AppDomain - returning the TextBox template for it.
            if (propertyDescriptor.Attributes.OfType<EditorAttribute>().Any() && !HasValidEditor(propertyDescriptor))
            {
                // An EditorAttribute whose base type cannot be resolved, or which yields no
                // editor, falls back to base selection. Without this check the UI editor template
                // would be chosen, because any EditorAttribute makes IsCustomTypeEditor true.
                return base.SelectTemplate(item, container);
            }

            if (IsCustomTypeEditor(propertyDefinition))
            {
                // The key is read through the virtual property so a subclass can swap the editor
                // template.
                return ResourceCache.GetResource(UIEditorDataTemplate) as DataTemplate;
            }
            // Reached only when no custom editor applies: a writable, non-enum property whose type
            // declares a TypeConverterAttribute is edited as text.
            if (IsEditableComplexDataType(propertyDescriptor))
            {
                return ResourceCache.GetResource("TextBoxDataTemplate") as DataTemplate;
            }
            if (IsChildOfStructType(propertyDefinition))
            {
                // A string or primitive member of a struct-typed parent gets its own template.
                return ResourceCache.GetResource("StructTypeDataTemplate") as DataTemplate;
            }
            // The last elseif condition - if it's not a value type then it's a reference type and is default handled by a textbox.
            if (!propertyDescriptor.PropertyType.IsValueType)
            {
                // Reference types not caught earlier go to the text box; remaining value types go
                // to the base selector.
                return ResourceCache.GetResource("TextBoxDataTemplate") as DataTemplate;
            }

            // All other cases will be handled by base drawing that allows to use custom editors.
            return base.SelectTemplate(item, container);
        }

        /// <summary>
        /// Checks whther the children of property grid should use a custom editor 
        /// </summary>
        /// <param name="propertyDefinition">The property definition.</param>
        protected virtual bool IsCustomTypeEditor(PropertyDefinition propertyDefinition)
        {
            PropertyDescriptor propertyDescriptor = propertyDefinition.PropertyDescriptor;
            if (propertyDescriptor == null)
            {
                return false;
            }

            // Computed first because it feeds both the read-only test and the final answer.
            bool isStandardValuesSupported = IsStandardValuesSupported(propertyDefinition);  
  
            // A read-only property with a value list gets no custom editor and falls through to
            // the later checks.
            if ((propertyDescriptor.IsReadOnly) && (isStandardValuesSupported))
            {
                return false;
            }

            // Any EditorAttribute, or any non-string IEnumerable type such as List<int>, selects
            // the UI editor. Otherwise a converter with standard values does.
            if (propertyDescriptor.Attributes.OfType<EditorAttribute>().Any() || IsCollectionType(propertyDescriptor.PropertyType))         
            {
                return true;
            }
         
            return isStandardValuesSupported;
        }

        /// <summary>
        /// Checks whether the type is a collection.
        /// </summary>
        /// <param name="type"> The type. </param>
        protected bool IsCollectionType(Type type)
        {
            // String is excluded because it implements IEnumerable over its chars. The interface
            // is looked up by name only.
            return type != typeof(String) && (type.GetInterface("IEnumerable") != null);
        }

        /// <summary>
        /// Checks whether the property is editable and its ConverterType is not EnumConverter.
        /// </summary>
        /// <param name="propertyDescriptor"> The PropertyDescriptor object. </param>
        protected bool IsEditableComplexDataType(PropertyDescriptor propertyDescriptor)
        {
            if (propertyDescriptor.IsReadOnly || propertyDescriptor.PropertyType.IsEnum)
            {
                return false;
            }

            // Uses the type's own CustomAttributes metadata, so a TypeConverterAttribute that is
            // inherited or supplied only through TypeDescriptor does not count.
            return propertyDescriptor.PropertyType.CustomAttributes.Any(a => a.AttributeType == typeof(TypeConverterAttribute)) && propertyDescriptor.Converter != null;
        }

        /// <summary>
        /// Checks whether the editor contained within the PropertyDescriptor object is an actual Type.
        /// </summary>
        /// <param name="propertyDescriptor"> The PropertyDescriptor object. </param>
        protected bool HasValidEditor(PropertyDescriptor propertyDescriptor)
        {
            IEnumerable<EditorAttribute> attributes = propertyDescriptor.Attributes.OfType<EditorAttribute>();
            // Only the first EditorAttribute is examined; a missing or blank base type name gives
            // false.
            var editorAttribute = attributes.FirstOrDefault();
            var editortype = editorAttribute?.EditorBaseTypeName;
            if (string.IsNullOrWhiteSpace(editortype))
            {
                return false;
            }

            // An unresolvable name gives null and so false. Otherwise the descriptor must actually
            // produce an editor for that base type.
            var editBasetype = Type.GetType(editortype);
            if (editBasetype != null && propertyDescriptor.GetEditor(editBasetype) != null)
            {
                return true;
            }
            return false;
        }      

        private bool IsStandardValuesSupported(PropertyDefinition propertyDefinition)
        {
            PropertyDescriptor pd = propertyDefinition.PropertyDescriptor;

            // Enums always report false here, whatever their converter supports.
            if (pd != null && pd.PropertyType.IsEnum)
            {
                return false;
            }

            // The definition itself is passed as the descriptor context; a missing descriptor or
            // converter gives false.
            return pd?.Converter?.GetStandardValuesSupported(propertyDefinition) == true;
        }

        /// <summary>
        /// Checks if the given property definition represents the child of the complex data type.
        /// </summary>
        private bool IsChildOfStructType(PropertyDefinition propertyDefinition)
        {
            if (propertyDefinition?.PropertyDescriptor == null)
            {
                return false;
            }
            // Only string members and members that the TypeExtensions.IsPrimitive helper accepts
            // qualify.
            if (propertyDefinition.PropertyDescriptor.PropertyType != typeof(string) && !Torrovio.Core.Shared.Extensions.TypeExtensions.IsPrimitive(propertyDefinition.PropertyDescriptor.PropertyType))
            {
                return false;
            }

            var parentProperty = propertyDefinition.ParentProperty?.PropertyDescriptor;
            // Requires a parent row, so top-level properties never count as struct children.
            return parentProperty != null && parentProperty.PropertyType.IsStruct();
        }
    }
}
