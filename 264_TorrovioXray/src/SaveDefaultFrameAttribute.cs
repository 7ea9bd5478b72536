using System;

namespace Torrovio.Xray
{
    /// <summary>
    /// Saves the value of a property into the default frame under the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class SaveDefaultFrameAttribute : Attribute
    {
        public SaveDefaultFrameAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name the value is saved under in the default frame.
        /// </summary>
        public string Name { get; }
    }
}
