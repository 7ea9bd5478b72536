using System.ComponentModel;

namespace RaltaRix.ExpressTranslators.Design.Services
{

    /// <summary>
    /// Provides services for creating extensions.
    /// </summary>
    public interface IExtensionCreator
    {

        /// <summary>
        /// Creates a type extension for the specified component.
        /// </summary>
        /// <param name="component">The component.</param>
        void CreateComponentTypeExtension(IComponent component);

        /// <summary>
        /// Creates an extension for the specified component.
        /// </summary>
        /// <param name="component">The component.</param>
        void CreateComponentExtension(IComponent component);

    }
}
