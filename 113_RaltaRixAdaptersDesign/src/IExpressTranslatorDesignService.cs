using System;
using System.Collections.Generic;

namespace RaltaRix.Adapters.Design {
    /// <summary>
    /// This interface defines a service for translating express parameter information to information
    /// useful at design-time in an RaltaRix Studio environment.
    /// </summary>
    public interface IExpressTranslatorDesignService {
        /// <summary>
        /// Returns a list of interface types that are targets designers can expose via the Express 
        /// target interface type parameter.  
        /// </summary>
        /// <param name="typeProviderAssembly">
        /// The name of an assembly used by the .NET runtime to resolve a list of interface types that 
        /// <see cref="ITarget"/>s of the designer which this interface's
        /// respective Express Translator Instance was obtained can expose via the Express
        /// target interface type parameter.  
        /// </param>
        /// <param name="baseType">Base-type to filter implementations from all implementations found (@see <paramref name="typeProviderAssembly"/>).  May be null, in which case all types are returned in the given assembly.</param>
        /// <returns>
        /// The list of interface types that <see cref="ITarget"/>s of the designer which this interface's
        /// respective Express Translator Instance was obtained can expose via the Express
        /// target interface type parameter.
        /// </returns>
        List<Type> ExpressTargetInterfaceTypes(string typeProviderAssembly, Type baseType);

        /// <summary>
        /// Gets the full type name of the designer given the Express 
        /// target designer type parameter.  
        /// </summary>
        /// <param name="target">
        /// The <see cref="ITarget"/> whose associated designer's type a query is made for.
        /// </param>
        /// <param name="designerTypeName">
        /// The <see cref="string"/> value for the Express target designer type parameter.     
        /// </param>
        /// <returns>
        /// <see langword="true"/> on success, <see langword="false"/> on failures.
        /// </returns>
        /// <remarks>
        /// This method will fail if the object on the <see cref="ITarget.Designer"/>
        /// <see cref="PropertyDescriptor"/> is not of type <see cref="ITargetDesigner"/>.
        /// </remarks>
        bool TryGetTargetDesignerTypeName(ITarget target, out string designerTypeName);
    }
}
