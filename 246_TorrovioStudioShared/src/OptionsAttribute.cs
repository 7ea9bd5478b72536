using System;

namespace Torrovio.Studio.Shared
{
    /// <summary>
    /// Marks an options type; the options dialog lists the pages by <see cref="Order"/>, highest first.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class OptionsAttribute : Attribute
    {
        public OptionsAttribute(int order)
        {
            Order = order;
        }

        public int Order { get; }
    }
}
