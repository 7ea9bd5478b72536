/*
 * Passes workspace setting changes on to the RaltaRix designer. The constructor subscribes to
 * IWorkspaceSettingsService.SettingChanged, and each change is raised again with this bridge as
 * sender.
 */
using System;
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;

namespace Torrovio.Design.Services;

/// <summary>
/// Provides the workspace settings to the designer.
/// </summary>
[Service(typeof(global::RaltaRix.Design.IWorkspaceSettingsBridge), Containers = SupportedContainers.Studio)]
public class WorkspaceSettingsBridge : global::RaltaRix.Design.IWorkspaceSettingsBridge
{
	private readonly IWorkspaceSettingsService mWorkspaceSettingsService;

	/// <summary>
	/// Initializes a new instance of the <see cref="WorkspaceSettingsBridge"/> class.
	/// </summary>
	/// <param name="workspaceSettingsService">Service used to access the settings of the workspace.</param>
	public WorkspaceSettingsBridge(IWorkspaceSettingsService workspaceSettingsService)
	{
		mWorkspaceSettingsService = workspaceSettingsService;

		mWorkspaceSettingsService.SettingChanged += WorkspaceSettingsService_SettingChanged;
	}

	/// <summary>
	/// The null-conditional invoke does nothing when the designer has no subscribers; only
	/// SettingName is copied from the original arguments.
	/// </summary>
	private void WorkspaceSettingsService_SettingChanged(object sender, SettingChangedEventArgs args) =>
		SettingChanged?.Invoke(this, new global::RaltaRix.Design.SettingBridgeChangedEventArgs(args.SettingName));

	/// <inheritdoc />
	public event EventHandler<global::RaltaRix.Design.SettingBridgeChangedEventArgs> SettingChanged;
}
