/*
 * Marker attribute with no data, allowed once per assembly and not inherited.
 */
using System;

namespace RaltaRix.Adapters {
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = false, Inherited = false)]
    public class TargetFactoryAssemblyAttribute : Attribute {
        public TargetFactoryAssemblyAttribute() {
        }
    }
}
