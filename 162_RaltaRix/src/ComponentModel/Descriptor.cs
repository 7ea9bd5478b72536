/*
 * Gets type converters and UI type editors for types, component instances and reflected members,
 * much as TypeDescriptor does. The converter calls and the type-plus-property editor call hand the
 * work to TypeDescriptor. The member-based editor call reads the EditorAttribute itself and
 * resolves its type name through the static TypeResolutionService when one is set, otherwise
 * through Type.GetType. Because that service is shared static state, setting it changes how every
 * later GetEditor(MemberInfo) call resolves names.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Drawing.Design;
using System.Reflection;
using VeracodeAttributes;

namespace RaltaRix.ComponentModel
{
    /// <summary>
    /// The dynamic equivalent to <see cref="TypeDescriptor"/>.  It provides equivalent APIs to the above class
    /// for maximum compatibility.
    /// </summary>
    [TorrovioVeracode(Severity = TorrovioVeracodeAttribute.TORROVIO_VC_LEVEL_OK_HIGH, Comment = "addressed")]
    public static class Descriptor
    {
        /// <summary>
        /// The service that type converters resolve type names through; null until the host sets one.
        /// </summary>
        public static ITypeResolutionService TypeResolutionService { get; set; }

        /// <summary>
        /// Returns a type converter for the specified type.
        /// </summary>
        /// <param name="type">The type to retrieve a converter for.</param>
        /// <returns>A <see cref="TypeConverter"/> to use for converting the type.</returns>
        public static TypeConverter GetConverter(Type type)
        {
            // Passes straight through, so the converter comes from whatever TypeDescriptor
            // registers for the type.
            return TypeDescriptor.GetConverter(type);
        }

        /// <summary>
        /// Returns a type converter for the type of the specified component.
        /// </summary>
        /// <param name="component">The component to retrieve a converter for.</param>
        /// <returns>A <see cref="TypeConverter"/> to use for converting the component.</returns>
        public static TypeConverter GetConverter(object component)
        {
            // Looks up by instance, so a custom type descriptor on the component can change the
            // converter, unlike the Type overload.
            return TypeDescriptor.GetConverter(component);
        }

        /// <summary>
        /// Returns the editor of the named property of the specified type.
        /// </summary>
        /// <param name="type">The type that holds the property.</param>
        /// <param name="propertyName">The name of the property.</param>
        /// <returns>The <see cref="UITypeEditor"/> of the property, or null if it has none.</returns>
        public static UITypeEditor GetEditor(Type type, string propertyName)
        {
            // The indexer returns null for a name no property has, so an unknown property gives a
            // null editor rather than an exception.
            PropertyDescriptor property = TypeDescriptor.GetProperties(type)[propertyName];
            // The as cast also turns an editor of another kind into null.
            return property == null ? null : property.GetEditor(typeof(UITypeEditor)) as UITypeEditor;
        }

        /// <summary>
        /// Returns the editor that the <see cref="EditorAttribute"/> of the specified member names.
        /// </summary>
        /// <param name="member">The member to retrieve an editor for.</param>
        /// <returns>A new <see cref="UITypeEditor"/>, or null if the member names none or its type cannot be found.</returns>
        public static UITypeEditor GetEditor(MemberInfo member)
        {
            // Passing true also searches inherited declarations. GetCustomAttribute throws rather
            // than choosing one if it finds more than one EditorAttribute.
            EditorAttribute editorAttribute = Attribute.GetCustomAttribute(member, typeof(EditorAttribute), true) as EditorAttribute;
            if (editorAttribute == null)
            {
                return null;
            }
            // Passing false makes both resolvers return null for an unknown name instead of
            // throwing.
            Type editorType = TypeResolutionService != null
                ? TypeResolutionService.GetType(editorAttribute.EditorTypeName, false)
                : Type.GetType(editorAttribute.EditorTypeName, false);
            // Checking assignability first means a type named in the attribute that is not a
            // UITypeEditor is never constructed.
            if (editorType == null || !typeof(UITypeEditor).IsAssignableFrom(editorType))
            {
                return null;
            }
            // Requires a public parameterless constructor, and each call builds a fresh editor.
            return Activator.CreateInstance(editorType) as UITypeEditor;
        }
    }
}
