using System.Xml.Linq;

namespace Torrovio.LegacyUpgrade.Shared.Steps
{
    /// <summary>
    /// Defines methods for processing variables during a legacy upgrade process.
    ///
    /// This interface is used for processing variables in projects as part of their upgrade from
    /// older versions of Torrovio Agent. It defines methods for determining the type of a variable
    /// and updating its properties.
    ///
    /// Classes that implement this interface are expected to:
    /// - Determine whether variables are composites based on code analysis and property checking.
    /// - Update the IsComposite and ContainsVariablesComposite properties according to findings.
    /// </summary>
    public interface IVariablesStep : ILegacyUpgradeStep
    {
        /// <summary>
        /// Determines the type of a given variable element based on its properties and values.
        /// If the element contains a "Class" element, its value is used to determine the type. 
        ///   - If the value is "UIModel", the variable is considered a UI model.
        ///   - If the value is "Composite", the variable is considered a composite.
        ///   - For other values, the type is derived from the last part of the value string.
        /// If the element does not contain a "Class" element, its name is used instead. 
        ///   - For variables containing DataPage, the type is determined using additional nested logic, 
        ///     specifically checking for properties of type Text or TextDisplay, and returning the appropriate type.
        /// </summary>
        /// <param name="element">The XML element representing the variable.</param>
        /// <returns>
        /// The type of the variable as a string, such as "UIModel", "Composite", "Text", "TextDisplay", or a safe default.</returns>
        string GetVariableType(XElement element);
    }
}
