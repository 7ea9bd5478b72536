namespace Torrovio.Diagnostics.Common;

/// <summary>
/// The name an enumeration value is shown by.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DisplayAttribute : Attribute
{
    public DisplayAttribute(string name)
    {
        Name = name;
    }

    /// <summary>
    /// The name shown for the value.
    /// </summary>
    public string Name { get; }
}
