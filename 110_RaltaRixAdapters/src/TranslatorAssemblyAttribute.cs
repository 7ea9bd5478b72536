using System;

namespace RaltaRix.Adapters
{
    /// <summary>
    /// Indicates that the assembly houses translators.
    /// </summary>
	[AttributeUsage(AttributeTargets.Assembly,AllowMultiple=false,Inherited=false)]
    public class TranslatorAssemblyAttribute : Attribute
    {
        /// <summary>
        /// Creates an instance of <see cref="TranslatorAssemblyAttribute"/> class.
        /// </summary>
        public TranslatorAssemblyAttribute()
        {
          
        }
    }
}
