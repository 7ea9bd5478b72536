/*
 * Three choices for starting an adapter; DoNotOpen, with the value 0, is the enum default.
 */
namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Describes how an adapter is initialized.
/// </summary>
public enum AdapterInitMode
{
    DoNotOpen,
    Open,
    OpenAndInterrogate,
}
