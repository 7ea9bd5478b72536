/*
 * Base for diagnostic tasks: holds the shared logger and result service, tracks Status with change
 * notification, and maps each status to an icon for display. Subclasses supply StartTask and
 * CancelTask and use CanCancel to guard cancellation.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.ProcessService.Services;

namespace Torrovio.Diagnostics.ProcessService.Tasks
{
	public abstract class DiagnosticTask : BaseNotifyPropertyChanged, IDiagnosticTask
	{
		private const string CLASS_NAME = nameof(DiagnosticTask);

		/// <summary>
		/// Looked up in the running application's resources; with no Application.Current every icon
		/// is null. These initializers run before the constructor sets Status to Idle.
		/// </summary>
		private readonly DrawingImage IDLE_TASK_ICON 			= (DrawingImage)Application.Current?.FindResource("EllipsisSvg");
		private readonly DrawingImage IN_PROGRESS_TASK_ICON 	= (DrawingImage)Application.Current?.FindResource("LoadingSvg");
		private readonly DrawingImage COMPLETED_TASK_ICON 		= (DrawingImage)Application.Current?.FindResource("CheckSvg-Green");
		private readonly DrawingImage FAILED_TASK_ICON 			= (DrawingImage)Application.Current?.FindResource("CloseSvg-Red");
		private readonly DrawingImage CANCELED_TASK_ICON 		= (DrawingImage)Application.Current?.FindResource("UserErrorSvg");

		protected readonly IFileLoggerService mFileLoggerService;
		public object Result { get; set; }
		private TaskStatus mStatus;
		public TaskStatus Status
		{
			get => mStatus;
			// Raises PropertyChanged on every set, even for an unchanged value, then updates
			// StatusIcon; an unknown status throws after mStatus is already stored.
			set
			{
				mStatus = value;
				RaisePropertyChanged(nameof(Status));
				switch(mStatus)
				{
				case TaskStatus.Idle:
					StatusIcon = IDLE_TASK_ICON;
					break;
				case TaskStatus.Running:
					StatusIcon = IN_PROGRESS_TASK_ICON;
					break;
				case TaskStatus.Succeeded:
					StatusIcon = COMPLETED_TASK_ICON;
					break;
				case TaskStatus.Canceled:
					StatusIcon = CANCELED_TASK_ICON;
					break;
				case TaskStatus.Failed:
					StatusIcon = FAILED_TASK_ICON;
					break;
				default:
					throw new ArgumentException($"{CLASS_NAME}.{nameof(Status)}: Unrecognized status: {mStatus.ToString()}");
				}
			}
		}

		private DrawingImage mTaskStatusIcon;
		public DrawingImage StatusIcon
		{
			get => mTaskStatusIcon;
			set
			{
				if(mTaskStatusIcon != value)
				{
					mTaskStatusIcon = value;
					RaisePropertyChanged(nameof(StatusIcon));
				}
			}
		}

		/// <summary>
		/// Returns the subclass's ToString, e.g. CollectionTask's progress text.
		/// </summary>
		public string Description { get => ToString(); }

		private readonly ITaskResultService mTaskResultService;
		public ITaskResultService TaskResultService { get => mTaskResultService; }

		protected DiagnosticTask(ITaskResultService taskResultService, IFileLoggerService fileLoggerService)
		{
			mFileLoggerService = fileLoggerService;
			mTaskResultService = taskResultService;
			Status = TaskStatus.Idle;
		}

		public abstract void StartTask(System.Threading.CancellationToken cancelToken);
		public abstract void CancelTask();

		/// <summary>
		/// True for Idle or Running; Failed or Succeeded logs a warning and returns false; a task
		/// already Canceled throws.
		/// </summary>
		public bool CanCancel()
		{
			string methodName = $"{CLASS_NAME}.{nameof(CanCancel)}";
			switch (Status)
			{
				case TaskStatus.Failed:
				case TaskStatus.Succeeded:
					mFileLoggerService.Warn($"{CLASS_NAME} already completed or failed. Unable to cancel: {this}");
					return false;
				case TaskStatus.Idle:
				case TaskStatus.Running:
					return true;
				case TaskStatus.Canceled:
					throw new ApplicationException($"{methodName}: Attempted to cancel the same task twice: {this}");
				default:
					throw new ApplicationException($"{methodName}: Unrecognized {nameof(Status)} '{Status}'");
			}
		}
		public override string ToString()
		{
			return $"{this.GetType()}: {Status}";
		}
	}
}
