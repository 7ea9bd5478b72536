using System;
using System.ComponentModel;
using Torrovio.Core.Extensions;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Reads the metadata attached to enumeration members.
    /// </summary>
    [Service(typeof(IEnumService), ServiceType.Singleton, SupportedContainers.All)]
    public class EnumService : IEnumService
    {
        /// <inheritdoc/>
        public string GetDescription(Enum value)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            var description = value.GetEnumAttribute<DescriptionAttribute>() as DescriptionAttribute;
            return description?.Description ?? value.ToString();
        }

        /// <inheritdoc/>
        public TAttribute GetAttribute<TEnum, TAttribute>(TEnum value) where TEnum : Enum where TAttribute : Attribute
        {
            return value.GetEnumAttribute<TAttribute>() as TAttribute;
        }
    }
}
