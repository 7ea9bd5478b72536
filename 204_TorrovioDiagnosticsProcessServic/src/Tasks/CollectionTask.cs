/*
 * Waits for the process tasks to finish and gathers the files they reported, plus extra service
 * and robotics logs, into the diagnostics dump folder. It can add screenshots of every monitor,
 * then zips the folder into the output directory and deletes the folder. StartTask blocks the
 * task's thread on mCollectionCompleteEvent. Meanwhile OnTaskCompleted, driven by the controller's
 * TaskCompleted event, counts ProcessTask completions and launches DoCollection once the threshold
 * is reached. mStopCollection is set by CancelTask or by closing the zip progress window, and is
 * polled between stages; every exit from DoCollection sets the event, so StartTask always returns.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using Torrovio.Diagnostics.Common;
using Torrovio.Diagnostics.Common.Interfaces;
using Torrovio.Diagnostics.Common.Startup.Services;
using Torrovio.Diagnostics.Common.Services;
using Torrovio.Diagnostics.Common.UI.Progress;
using Torrovio.Diagnostics.Common.ViewModels;
using Torrovio.Diagnostics.ProcessService.Services;
using Torrovio.Shared;

namespace Torrovio.Diagnostics.ProcessService.Tasks
{
	public class CollectionTask : DiagnosticTask
	{
		private const string CLASS_NAME = nameof(CollectionTask);
		private const string BASE_SCREENSHOT_NAME = "RobotDiagnosticsScreenShot";
		private const string VERSION_25 = "R25";

		/// <summary>
		/// Captured once from InitialTaskCount at construction; collection starts when completed
		/// ProcessTasks reach this value minus one.
		/// </summary>
		private readonly int mTotalTaskCount;
		/// <summary>
		/// Only changed under mTaskCompletedLock, as is mCollectionList while tasks are still
		/// completing.
		/// </summary>
		private int mCompletedTaskCount;
		private readonly List<string> mCollectionList;
		private readonly ITaskController mTaskController;
		private readonly object mTaskCompletedLock;
		/// <summary>
		/// Set by CancelTask or by the progress window's Closing handler and polled by DoCollection
		/// between stages and per copied file; nothing resets it.
		/// </summary>
		private bool mStopCollection;
		private CancellationToken mCancelToken;
		/// <summary>
		/// Created unsignaled; StartTask blocks on it until DoCollection or HandleCancellation sets
		/// it.
		/// </summary>
		private readonly ManualResetEvent mCollectionCompleteEvent;

		private readonly IProcessServiceSettingsService mProcessServiceSettings;
		private readonly IFileSystemService mFileSystemService;
		private readonly IPathService mPathService;
		private readonly IApplicationWindowService mApplicationWindowService;
		private readonly IWpfService mWpfService;

		/// <summary>
		/// Path of the archive being written; cleared after a successful zip, and deleted by
		/// UserConfirmFileDeletion when the user keeps canceled files.
		/// </summary>
		private string mLatestZipFile = "";
		public CollectionTask(ITaskController taskController, ITaskResultService taskResultService, IDIContainer diContainer, IFileLoggerService fileLoggerService)
			:base(taskResultService, fileLoggerService)
		{
			mTaskCompletedLock = new object();
			mCollectionCompleteEvent = new ManualResetEvent(false);
			mCollectionList = new List<string>();
			mCompletedTaskCount = 0;
			mStopCollection = false;
			mTaskController = taskController;
			mTotalTaskCount = taskController.InitialTaskCount;
			// Subscribing here rather than in StartTask means completions that happen before this
			// task starts are still counted.
			taskController.TaskCompleted += OnTaskCompleted;
			mProcessServiceSettings = diContainer.GetInstance<IProcessServiceSettingsService>();
			mFileSystemService = diContainer.GetInstance<IFileSystemService>();
			mPathService = diContainer.GetInstance<IPathService>();
			mApplicationWindowService = diContainer.GetInstance<IApplicationWindowService>();
			mWpfService = diContainer.GetInstance<IWpfService>();
		}
		/// <summary>
		/// Blocks the calling thread until collection ends; the token is only stored here and later
		/// handed to the zip step.
		/// </summary>
		public override void StartTask(CancellationToken cancelToken)
		{
			Status = TaskStatus.Running;
			mFileLoggerService.Info($"{CLASS_NAME}: CollectionTask has started. Now waiting for other tasks to complete...", logToConsole: false);
			mCancelToken = cancelToken;
			mCollectionCompleteEvent.WaitOne();
		}
		public override void CancelTask()
		{
			mFileLoggerService.Info($"{CLASS_NAME}: CollectionTask has been cancelled. File collection will be stopped...", logToConsole: false);
			// CanCancel throws if Status is already Canceled and returns false once Succeeded or
			// Failed, in which case the cancel only logs.
			if(CanCancel())
			{
				mStopCollection = true;
			}
		}

		/// <summary>
		/// Runs on whichever thread raises TaskCompleted; the lock keeps the count and file list
		/// consistent across concurrent completions.
		/// </summary>
		private void OnTaskCompleted(object sender, TaskCompletedEventArgs args)
		{
			string methodName = $"{CLASS_NAME}.OnTaskCompleted";
			lock (mTaskCompletedLock)
			{
				// Only ProcessTask completions are counted and contribute files, but any
				// completion re-checks the threshold below.
				if (args.DiagnosticTask is ProcessTask processTask)
				{
					++mCompletedTaskCount;
					foreach (string filePath in TaskResultService.TaskResults(processTask))
					{
						mCollectionList.Add(filePath);
					}
				}
				// Example: with InitialTaskCount 3 the collection starts after the second
				// ProcessTask completes. Unsubscribing first keeps DoCollection from being started
				// twice.
				if (mCompletedTaskCount == mTotalTaskCount - 1)
				{
					mTaskController.TaskCompleted -= OnTaskCompleted;
					// DoCollection is async void and runs synchronously until its first await, so
					// copying and screenshots happen while this lock is held.
					DoCollection();
				}
			}
		}

		/// <summary>
		/// Ends the task as Canceled, Failed or Succeeded; each return path sets
		/// mCollectionCompleteEvent, either directly or through HandleCancellation.
		/// </summary>
		private async void DoCollection()
		{
			string methodName = $"{CLASS_NAME}.DoCollection";

			var diagnosticsFolder = mProcessServiceSettings.DiagnosticsDumpLocation;

			if (mStopCollection)
			{
				mFileLoggerService.Info($"{methodName}: All other tasks have completed. File collection will not be done", logToConsole: false);

				// Canceled
				HandleCancellation(diagnosticsFolder);
				return;
			}

			// SafeCreateDirectory is only tried for a missing folder; if it fails the task ends as
			// Failed without copying anything.
			if (!mFileSystemService.DirectoryExists(diagnosticsFolder) && !mFileSystemService.SafeCreateDirectory(diagnosticsFolder))
			{
				Status = TaskStatus.Failed;
				mCollectionCompleteEvent.Set();
				mFileLoggerService.FatalError($"{methodName}: Failed to create output directory at {diagnosticsFolder}, will not be able to collect files.");
				return;
			}

			mFileLoggerService.Info($"{methodName}: All other tasks have completed. File collection will begin now");

			//Additional File Collection
			mCollectionList.AddRange(AdditionalFileCollection());

			// collect files from process service
			string r25FilePath = mPathService.CombinePath(diagnosticsFolder, VERSION_25);
			// Files are copied in list order, process task results first and then the additional
			// logs. Example: '...\R25\Logs\a.log' has parent folder 'R25', so it goes to the R25
			// subfolder of the dump folder, while '...\Logs\b.log' goes straight into the dump
			// folder.
			foreach (string filePath in mCollectionList)
			{
				// Checked per file so a cancel stops copying midway; HandleCancellation then runs
				// before any zipping.
				if(mStopCollection) { break; }
				// If the file is in the Rx folder, copy it to where we start to collect our logs
				var dir = mPathService.SafeDirectoryName(filePath);
				var parentDir = mPathService.SafeDirectoryName(dir);

				// If its R25, we need to create a new directory
				if (mPathService.GetFileName(dir) == VERSION_25 || mPathService.GetFileName(parentDir) == VERSION_25)
				{
					if(!mFileSystemService.DirectoryExists(r25FilePath))
					{
						mFileSystemService.SafeCreateDirectory(r25FilePath);
					}
					// R25 files are copied without the duplicate check used for the other files
					// below.
					mFileSystemService.CopyFile(filePath, r25FilePath);
				}
				else
				{
					// Skips files DirectoryContainsFile reports as already present; ProcessTask
					// starts the debugger with this same folder as its dump location.
					if (!mFileSystemService.DirectoryContainsFile(diagnosticsFolder, filePath))
					{
						mFileSystemService.CopyFile(filePath, diagnosticsFolder);
					}
					else
					{
						mFileLoggerService.Debug($"{methodName}: Already copied {filePath} to {diagnosticsFolder}", logToConsole: false);						
					}
				}

				

			}

			// screenshots of all monitors
			if (!mStopCollection && mProcessServiceSettings.CaptureScreenshot)
			{
				// Screenshots are written directly into the dump folder so they are zipped with
				// the rest.
				ScreenshotCollection();
			}

			// Zip all the collected files
			if(mStopCollection)
			{
				HandleCancellation(diagnosticsFolder);
				return;
			}

			bool zipSuccess = false;
			// The name carries the local time of zipping, so runs at different times produce
			// distinct archives.
			string zipArchiveName = $"Robot Diagnostics_{DateTime.Now.ToString("MM_dd_yyy_hh_mm_ss")}.zip";
			string zipArchiveFilePath = mPathService.CombinePath(mProcessServiceSettings.OutputDirectory, zipArchiveName);
			// Recorded before zipping so a cancel during the zip can remove the archive.
			mLatestZipFile = zipArchiveFilePath;

			mFileLoggerService.Info($"Zipping {mFileSystemService.SafeDirectoryFilesCount(diagnosticsFolder)} files in '{diagnosticsFolder}' to '{zipArchiveName}'");
			// With no main window the zip runs synchronously here; otherwise a progress window is
			// shown and the result of ZipFileWithProgress is awaited.
			if (mApplicationWindowService.GetApplicationMainWindow() == null)
			{
				zipSuccess = mFileSystemService.ZipDirectory(diagnosticsFolder, zipArchiveFilePath, mCancelToken);
			}
			else
			{
				zipSuccess = await ZipFileWithProgress(diagnosticsFolder, zipArchiveFilePath, mCancelToken);
			}
			// Closing the progress window before completion sets mStopCollection, so this also
			// covers a user abort; the archive is passed on for deletion only when the zip
			// reported success.
			if(mStopCollection)
			{
				HandleCancellation(diagnosticsFolder, zipSuccess ? zipArchiveFilePath : null);
				return;
			}
			if(zipSuccess)
			{
				mFileLoggerService.Info($"Zipping complete. Deleting '{diagnosticsFolder}'");
				// The dump folder is removed only after a successful zip, leaving the archive as
				// the output.
				mFileSystemService.SafeDeleteDirectory(diagnosticsFolder);
				Status = TaskStatus.Succeeded;
			}
			else
			{
				Status = TaskStatus.Failed;
				mCollectionCompleteEvent.Set();
				mFileLoggerService.FatalError($"{methodName}: Failed to zip up the collected files");
				return;
			}
			// Cleared so a later cancellation cannot delete this finished archive.
			mLatestZipFile = "";
			mCollectionCompleteEvent.Set();
		}

		/// <summary>
		/// Marks the task Canceled, asks the user about the files only when the dump folder exists,
		/// and always releases StartTask.
		/// </summary>
		private void HandleCancellation(string diagnosticsFolder, string zipArchiveFilePath = null)
		{
			Status = TaskStatus.Canceled;
			if (mFileSystemService.DirectoryExists(diagnosticsFolder))
			{
				UserConfirmFileDeletion(diagnosticsFolder, zipArchiveFilePath);
			}
			mCollectionCompleteEvent.Set();
		}


		/// <summary>
		/// A Yes deletes the dump folder and, when given, the finished zip; any other answer keeps
		/// the files in a timestamped Canceled_ subfolder of the dump folder and deletes
		/// mLatestZipFile if set.
		/// </summary>
		private void UserConfirmFileDeletion(string directoryToDelete, string fileToDelete)
		{
			Window window;
			// If the main window cannot be obtained, the message box is shown unowned.
			try
			{
				window = mApplicationWindowService.GetApplicationMainWindow();
			}
			catch (Exception)
			{
				window = null;
			}
			var msg = "Delete the collected files?";
			var caption = "Task Canceled";
			MessageBoxResult result;
			if (window != null)
			{
				result = System.Windows.MessageBox.Show(window, msg, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning);
			}
			else
			{
				result = System.Windows.MessageBox.Show(msg, caption, MessageBoxButton.YesNo, MessageBoxImage.Warning);
			}
			if(result == MessageBoxResult.Yes)
			{
				mFileLoggerService.Warn($"{CLASS_NAME}: User chose to delete '{directoryToDelete}'");
				mFileSystemService.SafeDeleteDirectory(directoryToDelete);
				if(fileToDelete != null)
				{
					mFileLoggerService.Warn($"{CLASS_NAME}: User chose to delete '{fileToDelete}'");
					mFileSystemService.DeleteFile(fileToDelete);
				}
			}
			else
			{
				// move the diagnostic outputs to another directory inside of this one {Status_Diagnostic_dateTime}: We need a unique prefix to stop this from where we was we start our r25 logs folder
				var canceledFilesFolderName = $"Canceled_RobotDiagnostics_{DateTime.Now.ToString("MM-dd-yy_HH-mm-ss")}";
				var canceledDirectory = mPathService.CombinePath(directoryToDelete, canceledFilesFolderName);
				var r25FilesDirectory = mPathService.CombinePath(canceledDirectory, VERSION_25);
				var r25CanceledFilesDirectory = mPathService.CombinePath(directoryToDelete, VERSION_25);
				mFileSystemService.SafeCreateDirectory(canceledDirectory);
				mFileSystemService.SafeCreateDirectory(r25FilesDirectory);
				// Folder contents are moved into the new subfolder first, then the top-level R25
				// contents go to its R25 folder and the top-level R25 folder is removed.
				mFileSystemService.MoveDirectoryContents(sourcePath: directoryToDelete, destinationPath: canceledDirectory);
				mFileSystemService.MoveDirectoryContents(sourcePath: r25CanceledFilesDirectory, destinationPath: r25FilesDirectory);
				mFileSystemService.SafeDeleteDirectory(r25CanceledFilesDirectory);
				mFileLoggerService.Info($"{CLASS_NAME}: User chose to preserve the canceled Diagnostic files, saving in '{canceledDirectory}' " +
						$"to be zipped up with future successful collection", logToConsole: false);
				
				if (!string.IsNullOrEmpty(mLatestZipFile))
				{
					mFileSystemService.DeleteFile(mLatestZipFile);
				}
			}
		}


		/// <summary>
		/// Shows a ProgressWindow hosting a ZipFileView and runs ZipFiles on a thread-pool thread,
		/// returning its success flag.
		/// </summary>
		private async System.Threading.Tasks.Task<bool> ZipFileWithProgress(string directory, string zipArchiveFilePath, CancellationToken cancellationToken)
		{
			var methodName = $"{CLASS_NAME}.ZipFileWithProgress";
			var zipFileView = new ZipFileView();
			var zipFileViewModel = zipFileView.DataContext as ZipFileViewModel;
			// Both DataContext casts must succeed; otherwise an ApplicationException is thrown
			// before any window is shown.
			if(zipFileViewModel == null)
			{
				throw new ApplicationException($"{methodName}: LightInject failed to set the ZipFileViewModel on the ZipFileView: {zipFileView}");
			}
			zipFileViewModel.SaveZipInfo(directory, zipArchiveFilePath, cancellationToken);
			var progressWindow = new ProgressWindow()
			{
				Title = $"Zipping {directory}"
			};
			var progressViewModel = progressWindow.DataContext as IProgressWindowContent;
			if(progressViewModel == null)
			{
				throw new ApplicationException($"{methodName}: LightInject failed to set the ProgressViewModel on the ProgressWindow: {progressWindow}");
			}
			progressViewModel.ContentView = zipFileView;
			zipFileViewModel.CurrentWindow = progressWindow;
			// Closing is vetoed while CanClose is false; either way further zipping and the close
			// button are disabled, and a close before DidComplete becomes a collection cancel that
			// DoCollection handles after the await.
			progressWindow.Closing += (object sender, CancelEventArgs args) =>
			{
				if(!zipFileViewModel.CanClose)
				{
					args.Cancel = true;
				}
				zipFileViewModel.CanZip = false;
				progressWindow.DisableCloseButton();
				if(!zipFileViewModel.DidComplete)
				{
					// this will trigger handling the cancel properly
					mStopCollection = true;
				}
			};

			// Closes the window through mWpfService.Invoke; that Close runs the Closing handler
			// above, where DidComplete decides whether it counts as a cancel.
			zipFileViewModel.OnProgressionCompleted += (object sender, EventArgs args) =>
			  {
				  mWpfService.Invoke(()=>{ 
					  progressWindow.Close();
				  });
			  };
			Window mainWindow = mApplicationWindowService.GetApplicationMainWindow();
			// With a main window the progress window is owned by it and centered over it.
			if (mainWindow != null)
			{
				progressWindow.Owner = mainWindow;
				progressWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			progressWindow.Show();
		
			// ZipFiles is a blocking call that will later call Close on the window when completed
			// Make sure that the progress window's dispatcher gets control back
			return await System.Threading.Tasks.Task.Run(() => zipFileViewModel.ZipFiles());
		}

		/// <summary>
		/// Each source is optional except RoboticsLogDirectory, whose top-level files are always
		/// enumerated; missing folders or files are simply skipped.
		/// </summary>
		private List<string> AdditionalFileCollection()
 		{
			var filesToCollect = new List<string>();
			//Updater Service 
			if (mProcessServiceSettings.UpdaterServiceLogDirectory != null &&
				mFileSystemService.DirectoryExists(mProcessServiceSettings.UpdaterServiceLogDirectory))
			{
				filesToCollect.AddRange(mFileSystemService.GetDirectoryFiles(mProcessServiceSettings.UpdaterServiceLogDirectory));
			}

			// RPA Service

			if (mProcessServiceSettings.RPAServiceLogDirectory != null)
			{

				var rpaServiceLogPath = mPathService.CombinePath(mProcessServiceSettings.RPAServiceLogDirectory, "RpaService.log");
				if (mFileSystemService.FileExists(rpaServiceLogPath))
				{
					filesToCollect.Add(rpaServiceLogPath);
				}
			}

			//Robotic Logs
			foreach (string filePath in mFileSystemService.GetDirectoryFiles(mProcessServiceSettings.RoboticsLogDirectory))
			{
				string fileName = mPathService.GetFileName(filePath);
				// Case-sensitive prefix match on the file name only, not the folder.
				if (fileName.StartsWith("Runtime") || fileName.StartsWith("Studio") ||
					fileName.StartsWith("Torrovio") || fileName.StartsWith("RobotDiagnostics"))
				{
					filesToCollect.Add(filePath);
				}
			}
			var logsDirectory = mPathService.CombinePath(mProcessServiceSettings.RoboticsLogDirectory, "Logs");
			if (mFileSystemService.DirectoryExists(logsDirectory))
			{
				filesToCollect.AddRange(mFileSystemService.GetDirectoryFiles(logsDirectory));
			}

			// for R25 we need the correct location 
			var r25Direcotry = mPathService.CombinePath(mProcessServiceSettings.RoboticsLogDirectory, VERSION_25);
			if (mFileSystemService.DirectoryExists(r25Direcotry))
			{
				foreach (string filePath in mFileSystemService.GetDirectoryFiles(r25Direcotry))
				{
					// Only top-level R25 files whose names contain Config are taken, plus every
					// file in R25\Logs.
					string fileName = mPathService.GetFileName(filePath);
					// Config Files
					if (fileName.Contains("Config"))
					{
						filesToCollect.Add(filePath);
					}
				}
				var r25LogDirectory = mPathService.CombinePath(mProcessServiceSettings.RoboticsLogDirectory, VERSION_25, "Logs");
				if (mFileSystemService.DirectoryExists(r25LogDirectory))
				{
					filesToCollect.AddRange(mFileSystemService.GetDirectoryFiles(r25LogDirectory));
				}
			}

			return filesToCollect;
		}

	/// <summary>
	/// Hides the application window during capture and writes one JPEG per monitor named by its
	/// index, e.g. RobotDiagnosticsScreenShot_0.jpg for the first.
	/// </summary>
	private void ScreenshotCollection()
		{
			mApplicationWindowService.HideApplication();
			for (int screenNum = 0; screenNum < Screen.AllScreens.Length; screenNum++)
			{
				Screen screen = Screen.AllScreens[screenNum];
				var screenshotFilePath = mPathService.CombinePath(
					mProcessServiceSettings.DiagnosticsDumpLocation,
					$"{BASE_SCREENSHOT_NAME}_{screenNum}.jpg");
				try
				{


					Bitmap bitmap = new Bitmap(screen.Bounds.Width, screen.Bounds.Height);
					using (Graphics g = Graphics.FromImage(bitmap))
					{
						// Bounds.Location is in virtual-screen coordinates, so copying from it to
						// 0,0 fills the bitmap with just this monitor.
						g.CopyFromScreen(screen.Bounds.Location, System.Drawing.Point.Empty, screen.Bounds.Size);
					}
					using (FileStream fs = System.IO.File.OpenWrite(screenshotFilePath))
					{
						bitmap.Save(fs, ImageFormat.Jpeg);
						fs.Flush();
						fs.Close();
					}
				}
				catch(Exception e)
				{

					// A failed capture is only logged; the loop moves on to the next monitor and
					// the application is shown again afterwards.
					mFileLoggerService.Error($"Unable to capture screenshot at:{screenshotFilePath} due to exception" ,e);
				}
			}

			mApplicationWindowService.ShowApplication();
		}

		/// <summary>
		/// Feeds the base Description; it divides by total minus one, matching the collection
		/// threshold.
		/// </summary>
		public override string ToString()
		{
			return ($"{mCompletedTaskCount} of {mTotalTaskCount-1} tasks completed. {mCollectionList.Count} files to be collected");
		}
	}
}
