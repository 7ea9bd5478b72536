using System.Security;
using Torrovio.Core;

namespace Torrovio.Core.Services;

/// <summary>
/// Provides methods to log off the current Windows user.
/// </summary>
public interface IWindowsLogoffService
{
    /// <summary>
    /// Logs off the current Windows user.
    /// </summary>
    void LogoffWindows();
}
