using System;

namespace Torrovio.Core.Services
{
    /// <summary>
    /// Converts values between types, through their type converters and <see cref="IConvertible"/>.
    /// </summary>
    public interface ITypeConversionService
    {
        bool CanConvert(Type fromType, Type toType);

        object ConvertTo(object value, Type destinationType, bool suppressErrors = true);

        T Convert<T>(object value);
    }
}
