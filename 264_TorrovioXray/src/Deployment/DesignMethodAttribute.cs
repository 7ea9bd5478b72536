using System;

namespace Torrovio.Xray.Deployment
{
    /// <summary>
    /// Where a design method may be run.
    /// </summary>
    [Flags]
    public enum ExecutionScope
    {
        None = 0,
        IDE = 1,
        Remote = 2,
        Memory = 4
    }

    /// <summary>
    /// Marks a framework service member as a design method: the category it is listed under
    /// ("Framework", "Config", "UIDetails", ...), the name of the method when it differs from the
    /// member's, and where it may be run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DesignMethodAttribute : Attribute
    {
        public DesignMethodAttribute(string category)
        {
            Category = category;
        }

        public DesignMethodAttribute(string category, string name)
            : this(category)
        {
            Name = name;
        }

        public DesignMethodAttribute(string category, ExecutionScope scope)
            : this(category)
        {
            Scope = scope;
        }

        /// <summary>
        /// Gets the category the design method is listed under.
        /// </summary>
        public string Category { get; }

        /// <summary>
        /// Gets the name of the method; null when it is the member's own name.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets where the method may be run; None when the method sets no scope.
        /// </summary>
        public ExecutionScope Scope { get; }
    }

    /// <summary>
    /// The type attribute a design method gives by default.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true, Inherited = true)]
    public class DefaultMethodAttributesAttribute : Attribute
    {
        public DefaultMethodAttributesAttribute(AttributeTypesEnum attributeType, string value, string attributeName)
        {
            AttributeType = attributeType;
            Value = value;
            AttributeName = attributeName;
        }

        public AttributeTypesEnum AttributeType { get; }

        public string Value { get; }

        public string AttributeName { get; }
    }

    /// <summary>
    /// The Xray type of a design method parameter ("object", "Container", "S32", ...).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public class XrayParameterTypeAttribute : Attribute
    {
        public XrayParameterTypeAttribute(string typeName)
        {
            TypeName = typeName;
        }

        public string TypeName { get; }
    }

    /// <summary>
    /// The property a design method parameter is taken from ("Runtime/AttachedFrameworkIdentifier").
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public class XrayParameterPropertyAttribute : Attribute
    {
        public XrayParameterPropertyAttribute(string propertyPath)
        {
            PropertyPath = propertyPath;
        }

        public string PropertyPath { get; }
    }

    /// <summary>
    /// Describes a design method parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public class XrayParameterDescriptionAttribute : Attribute
    {
        public XrayParameterDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }

    /// <summary>
    /// Describes the object instance a design method parameter takes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = true)]
    public class ObjectInstanceDescriptionAttribute : Attribute
    {
        public ObjectInstanceDescriptionAttribute(string description)
        {
            Description = description;
        }

        public string Description { get; }
    }
}
