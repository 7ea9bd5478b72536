using System.Windows;

using RaltaRix.Automation;
using RaltaRix.Design;

using Torrovio.Autopilot.Design.Capabilities;
using Torrovio.Autopilot.Design.Models;
using Torrovio.Design;
using Torrovio.Design.Models;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.RaltaRix.Settings;

namespace Torrovio.Autopilot.Design.Services;

/// <summary>
/// Provides helper methods related to interacting with automation assets.
/// </summary>
public interface IAutopilotHelper
{
    /// <summary>
    /// Creates or retrieves a Windows adapter matching the given model.
    /// </summary>
    /// <param name="createAdapterModel">Model describing what we are looking for.</param>
    /// <param name="createdAdapterName">Output to fill in with created adapter name.</param>
    /// <returns>Adapter identity if successful, null if not.</returns>
    ComponentIdentity? CreateOrGetWindowsAdapter(CreateWindowsAdapterModel createAdapterModel, out string? createdAdapterName);

    /// <summary>
    /// Creates or retrieves a Web adapter matching the given model.
    /// </summary>
    /// <param name="createAdapterModel">Model describing what we are looking for.</param>
    /// <param name="createdAdapterName">Output to fill in with created adapter name.</param>
    /// <returns>Adapter identity if successful, null if not.</returns>
    ComponentIdentity? CreateOrGetUniversalWebAdapter(CreateWebAdapterModel createAdapterModel, out string? createdAdapterName);

    /// <summary>
    /// Creates or retrieves a Text adapter matching the given model.
    /// </summary>
    /// <param name="createAdapterModel">Model describing what we are looking for.</param>
    /// <param name="createdAdapterName">Output to fill in with created adapter name.</param>
    /// <returns>Adapter identity if successful, null if not.</returns>
    ComponentIdentity? CreateOrGetTextAdapter(CreateTextAdapterModel createAdapterModel, out string? createdAdapterName);
}
