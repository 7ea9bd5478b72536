using System;

namespace Torrovio.Core.Shared
{
    /// <summary>
    /// Names the visualizer (an <see cref="Services.IUIVisualizer"/>, by assembly-qualified type name) that shows
    /// the values of the type it is placed on; it counts for derived types too.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Interface, Inherited = true)]
    public class UIVisualizerAttribute : Attribute
    {
        public UIVisualizerAttribute(string typeName)
        {
            TypeName = typeName;
        }

        public string TypeName { get; }
    }
}
