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
    /// Marks a framework service member as a design method, by the name (and the name of the
    /// method it stands in for) under which it is exposed, and where it may be run.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public class DesignMethodAttribute : Attribute
    {
        public DesignMethodAttribute(string name)
            : this(name, name)
        {
        }

        public DesignMethodAttribute(string name, string methodName)
        {
            Name = name;
            MethodName = methodName;
        }

        public DesignMethodAttribute(string name, ExecutionScope scope)
            : this(name)
        {
            Scope = scope;
        }

        /// <summary>
        /// Gets the name the design method is exposed under.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Gets the name of the method called for it.
        /// </summary>
        public string MethodName { get; }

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
