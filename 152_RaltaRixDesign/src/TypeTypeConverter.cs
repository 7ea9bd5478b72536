/*
 * Converts between Type values and display names for design-time property editing, with a fixed
 * list of common types shown under short names. The constructor fills a case-insensitive
 * name-to-type dictionary from two parallel arrays; ConvertTo looks names up by value, ConvertFrom
 * by key, and names not in the dictionary go to the shared type resolution service on Descriptor.
 */
namespace RaltaRix.Design;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Type = System.Type;

/// <summary>
/// <see cref="TypeConverter"/> implementation for the <see cref="Type"/> type. This particular
/// conversion class provides a standard list of supported common types such as Integer, String,
/// Float and of course System.Void. Common types are mapped to their short names.
/// </summary>
public class TypeTypeConverter : TypeConverter
{
    /// <summary>
    /// List of default type names
    /// </summary>
    public static readonly string[] DEFAULT_TYPE_NAMES = { "void", "String", "Boolean", "Integer", "Float", "Browse..." };

    /// <summary>
    /// List of default types
    /// </summary>
    public static readonly Type[] DEFAULT_TYPES = { typeof(void), typeof(string), typeof(bool), typeof(int), typeof(float), null };

    /// <summary>
    /// Keys compare case-insensitively, so "integer" and "INTEGER" both map to int; the "Browse..."
    /// entry maps to null.
    /// </summary>
    private Dictionary<string, Type> mTypeFromShortName =
        new Dictionary<string, Type>(StringComparer.OrdinalIgnoreCase);

    public TypeTypeConverter()
    {
        // The two arrays are paired by index, so they must stay the same length and in the same
        // order; a repeated name would make Add throw.
        for (int index = 0; index < DEFAULT_TYPE_NAMES.Length; index++)
            this.mTypeFromShortName.Add(DEFAULT_TYPE_NAMES[index], DEFAULT_TYPES[index]);
    }

    /// <inheritdoc />
    public override bool CanConvertTo(ITypeDescriptorContext context, Type destinationType)
    {
        if (destinationType == typeof(string))
            return true;
        return base.CanConvertTo(context, destinationType);
    }

    /// <inheritdoc />
    public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
    {
        if (sourceType == typeof(string))
            return true;
        return base.CanConvertFrom(context, sourceType);
    }

    /// <inheritdoc />
    public override object? ConvertTo(ITypeDescriptorContext context, System.Globalization.CultureInfo? culture, object? value, Type destinationType)
    {
        if (destinationType == typeof(string) && value != null && value is Type type)
        {
            // Mapped types get their short name, so typeof(int) gives "Integer"; any other type
            // falls back to its bare Name, without namespace.
            if (this.mTypeFromShortName.ContainsValue(type))
                return this.mTypeFromShortName.FirstOrDefault(x => x.Value == type).Key;
            else
                return type.Name;
        }
        return base.ConvertTo(context, culture, value, destinationType);
    }

    /// <inheritdoc />
    public override object? ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo? culture, object? value)
    {
        if (value is string)
        {
            var shortName = value as string;
            // Empty or whitespace-only text converts to null; the trimmed copy is only used for
            // this test, and the lookup below uses the text as given.
            if (string.IsNullOrEmpty(shortName!.Trim()))
                return null;
            try
            {
                Type type;
                // Selecting "Browse..." succeeds here but yields null, the same result as an
                // unresolvable name.
                if (this.mTypeFromShortName.TryGetValue(shortName, out type))
                    return type;
                else if (RaltaRix.ComponentModel.Descriptor.TypeResolutionService == null)
                    return null;
                else
                {
                    // The two false arguments ask the service not to throw on failure and to match
                    // case exactly; any exception still thrown is turned into null below.
                    return RaltaRix.ComponentModel.Descriptor.TypeResolutionService.GetType(shortName, false, false);
                }
            }
            catch
            {
                return null;
            }
        }
        return base.ConvertFrom(context, culture, value);
    }

    /// <inheritdoc />
    public override bool GetStandardValuesSupported(ITypeDescriptorContext? context)
    {
        return true;
    }

    /// <inheritdoc />
    public override TypeConverter.StandardValuesCollection? GetStandardValues(ITypeDescriptorContext? context)
    {
        var standardValuesList = new System.Collections.ArrayList(this.mTypeFromShortName.Keys);
        return new TypeConverter.StandardValuesCollection(standardValuesList);
    }

    /// <inheritdoc />
    public override bool GetStandardValuesExclusive(ITypeDescriptorContext? context)
    {
        // Standard values are the dictionary's short names, and exclusive means the editor offers
        // only that list.
        return true;
    }
}
