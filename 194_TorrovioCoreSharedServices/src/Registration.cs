using System;
using System.Collections.Generic;

namespace Torrovio.Core.Shared
{
    /// <summary>
    /// How a class marked with <see cref="RegistrationAttribute"/> is registered in the container.
    /// </summary>
    public enum RegistrationType
    {
        Transient,
        Singleton,

        /// <summary>
        /// A view's service (the diagnostics' utility launcher): registered as a transient.
        /// </summary>
        View
    }

    /// <summary>
    /// Marks a class that the registration service adds to the container, under the given interfaces or,
    /// where none is given, under all the interfaces it implements.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RegistrationAttribute : Attribute
    {
        public RegistrationAttribute()
            : this(RegistrationType.Transient)
        {
        }

        public RegistrationAttribute(RegistrationType registrationType, params Type[] interfaceTypes)
        {
            RegistrationType = registrationType;
            InterfaceTypes = interfaceTypes ?? new Type[0];
        }

        public RegistrationType RegistrationType { get; }

        public IEnumerable<Type> InterfaceTypes { get; }
    }
}
