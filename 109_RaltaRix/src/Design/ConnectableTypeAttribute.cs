using System;

namespace RaltaRix.Design
{
    /// <summary>
    /// Names the connectable host type that stands for the marked component or member in an automation.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Event, AllowMultiple = false, Inherited = true)]
    public class ConnectableTypeAttribute : Attribute
    {
        private Type mType;

        public string TypeName { get; }
        public string AssemblyName { get; }

        public ConnectableTypeAttribute(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }

            mType = type;
            TypeName = type.FullName;
            AssemblyName = type.Assembly.GetName().Name;
        }

        public ConnectableTypeAttribute(string typeName, string assemblyName)
        {
            if (string.IsNullOrEmpty(typeName))
            {
                throw new ArgumentNullException("typeName");
            }

            TypeName = typeName;
            AssemblyName = assemblyName;
        }

        /// <summary>
        /// The connectable host type, resolved from its assembly; a type named by string is also
        /// looked up by its full name in the assemblies already loaded. Null when it is found nowhere.
        /// </summary>
        public Type Type
        {
            get
            {
                if (mType == null)
                {
                    string qualifiedName = string.IsNullOrEmpty(AssemblyName) ? TypeName : TypeName + ", " + AssemblyName;
                    mType = Type.GetType(qualifiedName, false);

                    if (mType == null)
                    {
                        foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                        {
                            mType = assembly.GetType(TypeName, false);
                            if (mType != null)
                                break;
                        }
                    }
                }

                return mType;
            }
        }
    }
}
