using RaltaRix.Adapters.Text.DynamicProperties.HelperClasses;

namespace RaltaRix.Adapters.Text.DynamicProperties
{
    /// <summary>
    /// An object whose properties the property grid shows through <see cref="DynamicPropertyDescriptor"/>s:
    /// it says which properties it has, and gives their shown names and descriptions.
    /// </summary>
    public interface IDynamicTypeDescriptor
    {
        PropertyCommand[] GetPropertyCommands();

        string GetLocalizedName(string Name);

        string GetLocalizedDescription(string Description);
    }
}
