namespace Torrovio.Brokers.Platform.DotNet
{
    using System;

    /// <summary>
    /// This assembly attribute points to the static method that will return a new .NET UI framework broker
    /// instance.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class DotNetFrameworkBrokerAttribute : Attribute
    {
        /// <summary>
        /// Performs initialization of the instance.
        /// </summary>
        /// <param name="typeName">represents the Type that holds a static method to create the .NET
        /// framework broker.</param>
        /// <param name="methodName">represents the method to create the .NET framework broker.</param>
        public DotNetFrameworkBrokerAttribute(string typeName, string methodName)
        {
            // Both names are resolved in the assembly carrying this attribute. TypeName goes
            // through Assembly.GetType, so it needs the namespace-qualified name. MethodName must
            // be a public static method with no parameters that returns an IFrameworkBroker. Only
            // the first such attribute is read.
            mTypeName = typeName;
            mMethodName = methodName;
        }

        /// <summary>
        /// Gets the Type that holds a static method to create the .NET framework broker.
        /// </summary>
        public string TypeName { get { return mTypeName; } }
        
        /// <summary>
        /// Gets the method that creates the .NET framework brokers.
        /// </summary>
        public string MethodName { get { return mMethodName; } }

        #region Private Fields

        // The Type that holds a static method to create the .NET framework broker.
        private string mTypeName;
        
        // Represents the method that creates the .NET framework broker.
        private string mMethodName;

        #endregion
    }
}
