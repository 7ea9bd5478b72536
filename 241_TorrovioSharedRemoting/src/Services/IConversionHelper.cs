/*
 * Checks whether one type converts to another, and converts values by generic or runtime type.
 */
using System;
using System.IO.Compression;

namespace Torrovio.Shared.Remoting.Services
{
    public interface IConversionHelper
    {
        bool CanConvert(Type fromType, Type toType);
        T    Convert<T>(object value);
        object ConvertTo(object value, Type destinationType);
    }
}
