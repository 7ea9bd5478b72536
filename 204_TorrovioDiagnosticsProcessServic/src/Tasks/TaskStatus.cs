namespace Torrovio.Diagnostics.ProcessService.Tasks
{
	/// <summary>
	/// State of a diagnostic task, shown by its status icon
	/// </summary>
	public enum TaskStatus
	{
		Idle,
		Running,
		Succeeded,
		Canceled,
		Failed
	}
}
