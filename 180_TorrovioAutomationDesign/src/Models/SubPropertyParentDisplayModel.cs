namespace Torrovio.Automation.Design.Models;

/// <summary>
/// Represents the model for sub-property's parent item, in order to display parent properties in the expression editor.
/// </summary>
public class SubPropertyParentDisplayModel
{
    /// <summary>
    /// The display name of the parent property.
    /// </summary>
    public string DisplayName { get; set; }

    /// <summary>
    /// The type name of the parent property.
    /// </summary>
    public string TypeName { get; set; }
}
