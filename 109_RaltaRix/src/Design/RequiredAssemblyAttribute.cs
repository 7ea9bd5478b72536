using System;

namespace RaltaRix.Design
{
    /// <summary>
    /// Names an assembly file a design component needs; the component is valid only when the
    /// file loads.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public class RequiredAssemblyAttribute : Attribute
    {
        public string AssemblyName { get; }

        public RequiredAssemblyAttribute(string assemblyName)
        {
            AssemblyName = assemblyName;
        }
    }
}
