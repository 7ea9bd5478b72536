using System.ComponentModel;
using System.ComponentModel.Design;
using System.Reflection;
using RaltaRix.Adapters;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    ///   A service for creating components on an <see cref="IAdapter"/> and <see cref="ITarget"/> level.
    /// </summary>
    public interface IAdapterComponentCreator {
        /// <summary>
        ///   Initializes this <see cref="IAdapterComponentCreator"/>.
        /// </summary>
        /// <param name="designerHost"> The <see cref="IDesignerHost"/> to manage designer instances. </param>
        /// <param name="assemblyReferenceManager"> The <see cref="IAssemblyReferenceManager"/> managing assembly references. </param>
        /// <param name="typeResolutionService"> Service that gives CLR types given type names. </param>
        void Initialize(IDesignerHost designerHost, Torrovio.RaltaRix.Design.IAssemblyReferenceManager assemblyReferenceManager, IExtendedTypeResolutionService typeResolutionService);

        /// <summary>
        /// Creates and returns a component of a given type.
        /// </summary>
        /// <returns>An component of the given type.</returns>
        T CreateComponent<T>();
        
        /// <summary>
        /// Creates and returns a named component of a given type.
        /// </summary>
        /// <param name="name"> The name to be assigned to the component. </param>
        /// <returns>An component of the given type.</returns>
        T CreateComponent<T>(string name);
        
        /// <summary>
        /// Creates and returns a component of a given type.
        /// </summary>
        /// <param name="type"> The type of the component to create. </param>
        /// <returns>An component of the given type.</returns>
        IComponent CreateComponent(System.Type type);

        /// <summary>
        /// Creates and returns a named component of a given type.
        /// </summary>
        /// <param name="type"> The type of the component to create. </param>
        /// <param name="name"> The name to be assigned to the component. </param>
        /// <returns>An component of the given type.</returns>
        IComponent CreateComponent(System.Type type, string name);

        /// <summary>
        /// An AssemblyName identifies the assembly by simple name and optionally version, culture
        /// and public key token, not by file location. The identity supplied here decides which
        /// assembly is referenced.
        /// </summary>
        void ReferenceAssembly(AssemblyName assemblyName);
    }
}
