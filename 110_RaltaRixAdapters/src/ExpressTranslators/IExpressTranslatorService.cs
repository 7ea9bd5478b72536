/*
 * Uses the try pattern to find the target Type for a native type name within a container; the
 * native version arrives as a string.
 */
using System;

namespace RaltaRix.Adapters.ExpressTranslators
{
    public interface IExpressTranslatorService
    {
        bool TryGetTargetType(IExpressContainer container, string nativeTypeName, string nativeVersion, out Type targetType);
    }
}
