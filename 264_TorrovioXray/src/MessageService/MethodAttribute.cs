using System;

namespace Torrovio.Xray.MessageService
{
    /// <summary>
    /// Names the method under which an Xray application member is reached through the message service.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class MethodAttribute : Attribute
    {
        public MethodAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Gets the name of the method as the message service knows it.
        /// </summary>
        public string Name { get; }
    }

    /// <summary>
    /// Names the group of methods a message service method belongs to.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class MethodGroupAttribute : Attribute
    {
        public MethodGroupAttribute(string group)
        {
            Group = group;
        }

        /// <summary>
        /// Gets the name of the method group.
        /// </summary>
        public string Group { get; }
    }
}
