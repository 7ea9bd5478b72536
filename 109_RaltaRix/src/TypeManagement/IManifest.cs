using System;
using System.Reflection;
using RaltaRix.Serialization;

namespace RaltaRix.TypeManagement
{
    /// <summary>
    /// Provides arguments for the AssemblyService events.
    /// </summary>
    public class AssemblyEventArgs : EventArgs
    {        
        /// <summary>
        /// Provides the requested assembly information via the resolve assembly event.
        /// </summary>
        public readonly Assembly Assembly;

        /// <summary>
        /// Provides the original AssemblyName requested to be resolved via the resolve assembly event, prior to any redirection requests.
        /// </summary>
        public readonly AssemblyName OriginalAssemblyName;

        /// <summary>
        /// OriginalAssemblyName is the name as first requested, so handlers can tell it apart from
        /// the identity of the assembly actually supplied.
        /// </summary>
        public AssemblyEventArgs(Assembly assembly, AssemblyName originalAssemblyName)
        {
            Assembly = assembly;
            OriginalAssemblyName = originalAssemblyName;
        }
    }

    /// <summary>
    /// Represents the method that will handle the AssemblyService events.
    /// </summary>
    public delegate void AssemblyRedirectResolveEventHandler(object sender, AssemblyEventArgs e);


    /// <summary>
    /// Provides the arguments for the ReferenceAdded and ReferenceRemoved events.
    /// </summary>
    public class ReferencesChangedEventArgs : EventArgs
    {
        /// <summary>
        /// Contains the reference for the event.
        /// </summary>
        public readonly IReference Reference;

        public ReferencesChangedEventArgs(IReference reference)
        {
            Reference = reference;
        }

        /// <summary>
        /// Reference is not checked in the constructor, so this throws when the args were built
        /// with null.
        /// </summary>
        public override string ToString()
        {
            return Reference.Name;
        }
    }

    /// <summary>
    /// Represents the method that will handle the ReferenceAdded and ReferenceRemoved events.
    /// </summary>
    public delegate void ReferenceAddedEventHandler(object sender, ReferencesChangedEventArgs e);

    /// <summary>
    /// Same signature as ReferenceAddedEventHandler but a distinct delegate type, so a handler
    /// variable of one type cannot be assigned to the other.
    /// </summary>
    public delegate void ReferenceRemovedEventHandler(object sender, ReferencesChangedEventArgs e); 
}
