/*
 * Lists the stages of a fixup: not started, in progress, complete.
 */
namespace RaltaRix.Automation.Runtime;
public enum FixupStatus
{
	NotStarted = 0,
	InProgress = 1,
	Complete = 2
}
