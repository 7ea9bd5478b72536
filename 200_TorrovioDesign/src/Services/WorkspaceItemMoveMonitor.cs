/*
 * Blocks moves of automation files across workspace container boundaries when the container change
 * validator rejects them. Initialize subscribes to the index service's WorkspaceItemCanMove event,
 * and Dispose removes the handler and clears the field, so Initialize must be called once after
 * construction and not after Dispose. For each move the handler looks up the file and the
 * containers of the old and new paths, picks the out-of-container or into-container check, and on
 * refusal shows the validator's message and cancels the move.
 */
using System;
using Torrovio.Core.Shared;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using Torrovio.Studio.Shared;

namespace Torrovio.Design.Services;

/// <summary>
/// Service used to handle the move of files in the container.
/// </summary>
[Service(typeof(IWorkspaceItemMoveMonitor), Containers = SupportedContainers.Studio)]
public class WorkspaceItemMoveMonitor: IWorkspaceItemMoveMonitor
{
	private readonly IWorkspaceContainerService mWorkspaceContainerService;
	private readonly IMessageService mMessageService;
	private readonly IContainerChangeValidator mContainerChangeValidator;
	private readonly ICapabilitiesService mCapabilitiesService;

	/// <summary>
	/// Not readonly because Dispose clears it; Dispose checks it first, so later calls do nothing.
	/// </summary>
	private IWorkspaceIndexService mWorkspaceIndexService;

	/// <summary>
	/// Initializes a new instance of the <see cref="WorkspaceItemMoveMonitor"/> class.
	/// </summary>
	/// <param name="workspaceContainerService">Service used to get information about the workspace container.</param>
	/// <param name="workspaceIndexService">Service used to get information about the the files in the
	/// container.</param>
	/// <param name="messageService">Service used to show message window.</param>
	/// <param name="containerChangeValidator">Service used to validate container change.</param>
	/// <param name="capabilitiesService">The service used to determine the capabilities of the workspace container.</param>
	public WorkspaceItemMoveMonitor(IWorkspaceContainerService workspaceContainerService,
		IWorkspaceIndexService workspaceIndexService, IMessageService messageService,
		IContainerChangeValidator containerChangeValidator, ICapabilitiesService capabilitiesService)
	{
		mWorkspaceContainerService = workspaceContainerService;
		mWorkspaceIndexService = workspaceIndexService;
		mMessageService = messageService;
		mContainerChangeValidator = containerChangeValidator;
		mCapabilitiesService = capabilitiesService;
	}

	/// <inheritdoc />
	public void Initialize() =>
		mWorkspaceIndexService.WorkspaceItemCanMove += WorkspaceIndexService_OnWorkspaceItemCanMove;

	/// <inheritdoc />
	public void Dispose()
	{
		if (mWorkspaceIndexService != null)
		{
			mWorkspaceIndexService.WorkspaceItemCanMove -= WorkspaceIndexService_OnWorkspaceItemCanMove;
			mWorkspaceIndexService = null;
		}
	}

	private void WorkspaceIndexService_OnWorkspaceItemCanMove(object sender,
		WorkspaceItemCanMoveEventArgs e)
	{
		var oldPath = e.OldPath;
		var newPath = e.NewPath;

		// Blank paths throw from inside the event handler, using the parameter names sourcePath
		// and destinationPath.
		if (string.IsNullOrWhiteSpace(oldPath))
		{
			throw new ArgumentNullException("sourcePath");
		}

		if (string.IsNullOrWhiteSpace(newPath))
		{
			throw new ArgumentNullException("destinationPath");
		}

		var file = mWorkspaceIndexService.GetFile(oldPath);

		if (file == null)
		{
			return;
		}

		// Only automation files are checked; unknown files and files of other types move without a
		// check.
		if (file.Type != DesignerType.Automation)
		{
			return;
		}

		var sourceContainer = mWorkspaceContainerService.GetContainerFileByPath(oldPath);

		var destinationContainer = mWorkspaceContainerService.GetContainerFileByPath(newPath);

		// A move that stays entirely outside containers, or within one container, needs no check.
		if (sourceContainer == default && destinationContainer == default)
		{
			return;
		}

		if (sourceContainer != default && destinationContainer != default &&
			sourceContainer.Id == destinationContainer.Id)
		{
			return;
		}

		bool canMove;
		var outMessage = string.Empty;

		// A missing destination container, or one that behaves as a folder, counts as leaving the
		// source. For example, moving into a folder-like container B runs CanMoveOutOfContainer,
		// while moving into an ordinary container B runs CanMoveIntoContainer with B's id.
		if (destinationContainer == null || mCapabilitiesService.ContainerBehavesAsFolder(destinationContainer.Path))
		{
			canMove = mContainerChangeValidator.CanMoveOutOfContainer(new global::RaltaRix.Design.ComponentIdentity(file.Id), out outMessage);
		}
		else
		{
			canMove = mContainerChangeValidator.CanMoveIntoContainer(new global::RaltaRix.Design.ComponentIdentity(file.Id), destinationContainer.Id,
				out outMessage);
		}

		if (canMove) return;
		
		mMessageService.ShowError(outMessage);
		e.Cancel = true;
	}
}
