using System;
using RaltaRix.ComponentModel;
using Torrovio.RaltaRix;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Converts values between types; the service form of <see cref="ConvertHelper"/>.
    /// </summary>
    [Service(typeof(ITypeConversionService), ServiceType.Singleton, SupportedContainers.All)]
    public class TypeConversionService : ITypeConversionService
    {
        /// <inheritdoc/>
        public bool CanConvert(Type fromType, Type toType)
        {
            return ConvertHelper.CanConvert(fromType, toType);
        }

        /// <inheritdoc/>
        public object ConvertTo(object value, Type destinationType, bool suppressErrors = true)
        {
            return ConvertHelper.ConvertTo(value, destinationType, suppressErrors);
        }

        /// <inheritdoc/>
        public T Convert<T>(object value)
        {
            return ConvertHelper.Convert<T>(value);
        }
    }
}
