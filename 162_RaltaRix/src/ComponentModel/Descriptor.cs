using System;
using System.ComponentModel;
using System.ComponentModel.Design;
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
            return TypeDescriptor.GetConverter(type);
        }

        /// <summary>
        /// Returns a type converter for the type of the specified component.
        /// </summary>
        /// <param name="component">The component to retrieve a converter for.</param>
        /// <returns>A <see cref="TypeConverter"/> to use for converting the component.</returns>
        public static TypeConverter GetConverter(object component)
        {
            return TypeDescriptor.GetConverter(component);
        }
    }
}
