using System;

namespace Torrovio.Core.Shared
{
    /// <summary>
    /// Marks a property that takes whatever its editor returns: a null result of a modal editor is set on it too
    /// (for other properties a null from a modal editor leaves the value as it was).
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public class AlwaysShowDropDownEditorAttribute : Attribute
    {
    }
}
