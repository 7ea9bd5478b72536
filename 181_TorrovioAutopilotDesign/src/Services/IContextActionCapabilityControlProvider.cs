using System.Windows;
using System.Windows.Controls;

using Newtonsoft.Json;

using Torrovio.Autopilot.Design.Capabilities.Models;
using Torrovio.Autopilot.Design.Models;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Models.Application;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Provides a content control for custom UI to handle a context action.
/// </summary>
public interface IContextActionCapabilityControlProvider
{
    /// <summary>
    /// Gets a <see cref="Control"/> for use in a <see cref="Window"/> for handling a context action.
    /// </summary>
    /// <param name="capability">Capability to get a content control for.</param>
    /// <param name="arguments">Arguments required by the custom control.</param>
    ContentControl GetContentControl(ContextActionCapabilityModel capability, object? arguments = null);
}
