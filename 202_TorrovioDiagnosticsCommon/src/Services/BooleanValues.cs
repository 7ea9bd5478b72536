namespace Torrovio.Diagnostics.Common.Services;

/// <summary>
/// The values a yes/no setting takes.
/// </summary>
public enum BooleanValues
{
    False,
    True
}
