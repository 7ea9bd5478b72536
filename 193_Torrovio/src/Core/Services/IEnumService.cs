using System;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Reads the metadata attached to enumeration members.
    /// </summary>
    public interface IEnumService
    {
        /// <summary>
        /// Gets the description of an enumeration value: its <see cref="System.ComponentModel.DescriptionAttribute"/>, else its name.
        /// </summary>
        string GetDescription(Enum value);

        /// <summary>
        /// Gets the attribute of type <typeparamref name="TAttribute"/> on an enumeration value, or null.
        /// </summary>
        TAttribute GetAttribute<TEnum, TAttribute>(TEnum value) where TEnum : Enum where TAttribute : Attribute;
    }
}
