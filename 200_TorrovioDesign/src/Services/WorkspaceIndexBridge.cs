/*
 * Exposes the Studio workspace index to the RaltaRix designer through its IWorkspaceIndexBridge.
 * Renames and path lookups go to IWorkspaceIndexService after argument checks, and that service's
 * DependentFileAdded events are raised again in the designer's event type. The constructor makes
 * the subscription, so events flow from the moment the bridge is created.
 */
using System;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services;

/// <inheritdoc/>
[Service(typeof(global::RaltaRix.Design.IWorkspaceIndexBridge), Containers = SupportedContainers.Studio)]
public class WorkspaceIndexBridge: global::RaltaRix.Design.IWorkspaceIndexBridge
{
	private readonly IWorkspaceIndexService mWorkspaceIndexService;

	/// <summary>
	/// Initializes a new instance of the <see cref="WorkspaceIndexBridge"/>.
	/// </summary>
	/// <param name="workspaceIndexService">The service that provides information about the
	/// files in the workspace index.</param>
	public WorkspaceIndexBridge(IWorkspaceIndexService workspaceIndexService)
	{
		mWorkspaceIndexService = workspaceIndexService;
		mWorkspaceIndexService.DependentFileAdded += WorkspaceIndexService_DependentFileAdded;
	}

	/// <inheritdoc/>
	public bool RenameFile(string uri, string newUri)
	{
		if (string.IsNullOrEmpty(uri))
		{
			throw new ArgumentNullException(nameof(uri));
		}

		if (string.IsNullOrEmpty(newUri))
		{
			throw new ArgumentNullException(nameof(newUri));
		}

		return mWorkspaceIndexService.RenameFile(uri, newUri);
	}

	public event global::RaltaRix.Design.DependentWorkspaceItemEventHandler DependentFileAdded;

	/// <inheritdoc />
	public string GetPath(string id)
	{
		// A whitespace-only id throws here, while an unknown id or a file with a blank path gives
		// null rather than an exception.
		if (string.IsNullOrWhiteSpace(id))
		{
			throw new ArgumentNullException(nameof(id));
		}

		var file = mWorkspaceIndexService.GetFileById(id);

		if (file == null || string.IsNullOrWhiteSpace(file.Path))
		{
			return null;
		}

		return file.Path;
	}

	/// <summary>
	/// Wraps the parent file id in a ComponentIdentity and keeps the original sender, so handlers
	/// see the index service as sender, not this bridge.
	/// </summary>
	private void WorkspaceIndexService_DependentFileAdded(object sender, DependentFileInformationEventArgs e) =>
		DependentFileAdded?.Invoke(sender,
			new global::RaltaRix.Design.DependentWorkspaceItemEventArgs(new global::RaltaRix.Design.ComponentIdentity(e.ParentFileInfo.Id), e.Path));
}
