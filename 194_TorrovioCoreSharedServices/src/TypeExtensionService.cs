using System;
using Torrovio.Core.Shared.Extensions;

namespace Torrovio.Core.Shared.Services
{
    /// <summary>
    /// How the studio sees a type: primitive where it is edited as one value (see <see cref="TypeExtensions.IsPrimitive"/>).
    /// </summary>
    [Registration(RegistrationType.Singleton)]
    public class TypeExtensionService : ITypeExtensionService
    {
        public bool IsPrimitiveType(Type type)
        {
            return TypeExtensions.IsPrimitive(type);
        }
    }
}
