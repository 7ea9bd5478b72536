/*
 * Approval state used by recording view models: approved or pending.
 */
namespace Torrovio.RASL.Design.Recording.ViewModels;

public enum ApprovalStatus
{
    Approved,
    PendingApproval
}
