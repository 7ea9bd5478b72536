/*
 * Declares a single check of whether a Type counts as primitive.
 */
using System;

namespace Torrovio.Core.Shared.Services
{
    public interface ITypeExtensionService
    {
        bool IsPrimitiveType(Type type);
    }
}
