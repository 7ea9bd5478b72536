using System;

namespace Torrovio.Core.UI
{
    /// <summary>
    /// Marks a type editor (or a property) whose value is only set through the editor: the property grid shows it read only.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Property, AllowMultiple = false)]
    public class ReadOnlyEditorAttribute : Attribute
    {
    }
}
