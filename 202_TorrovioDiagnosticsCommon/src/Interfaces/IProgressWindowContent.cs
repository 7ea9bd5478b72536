using System.Windows.Controls;

namespace Torrovio.Diagnostics.Common.Interfaces;

/// <summary>
/// What a progress window shows.
/// </summary>
public interface IProgressWindowContent
{
    /// <summary>
    /// The view the progress window shows.
    /// </summary>
    UserControl ContentView { get; set; }
}
