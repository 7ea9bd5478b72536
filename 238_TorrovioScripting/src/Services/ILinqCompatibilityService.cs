namespace Torrovio.Scripting.Services
{
    using System;

    /// <summary>
    /// Assists in the LINQ compatibility.
    /// </summary>
    public interface ILinqCompatibilityService
    {
        /// <summary>
        /// Indicates if this type is IEnumerable and is, or derives from IEnumerable{ItemType}
        /// </summary>
        bool IsLinqCompatible(Type type, out Type enumerableType, out Type itemType);

        /// <summary>
        /// Gets an object that is compatible with LINQ for the specified object.
        /// </summary>
        object ConvertToLinqCompatibleObject(object obj);

        /// <summary>
        /// Gets the type of the IEnumerable{T} type argument.
        /// </summary>
        Type GetListItemType(Type type);
    }
}
