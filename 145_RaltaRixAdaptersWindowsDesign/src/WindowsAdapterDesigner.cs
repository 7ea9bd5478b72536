/*
 * Design-time support for the concrete WindowsAdapter, built on WindowsAdapterBaseDesigner. After
 * base initialization it subscribes to component changes. When the adapter's Path property
 * changes, it resolves the new path through ResolveWindowsPathProperties and writes back the
 * resolved path, working directory, target path, arguments and start method. When resolution
 * fails, or the new path is empty, it shows the error and resets Path and WorkingDirectory.
 */
using System;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Windows.Forms;
using System.IO;
using RaltaRix.ComponentModel;
using RaltaRix.Configuration;
using RaltaRix.Design;
using RaltaRix.Utils;
using RaltaRix.Utils.Extensions;
using RaltaRix.Interop.External.Windows;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Provides design-time behavior for a WindowsAdapter.
	/// </summary>
	public class WindowsAdapterDesigner : WindowsAdapterBaseDesigner
    {
		#region Fields

		private WindowsAdapter mWindowsAdapter;
		private IComponentChangeService mComponentChangeService;
		private Torrovio.RaltaRix.Services.IContextHelperService mContextHelperService;
		private System.Windows.Forms.Design.IUIService mUIService;
		#endregion

		#region Overridden from Component

		public override void Initialize(IComponent component)
		{
			// The concrete WindowsAdapter type is required because the change handler reads and
			// writes its path-related properties.
			this.mWindowsAdapter = component as WindowsAdapter;
			if (this.mWindowsAdapter == null)
				throw new NotSupportedException("WindowsAdapterDesigner can only support classes that implement WindowsAdapter.");

			base.Initialize(component);

			this.mComponentChangeService = this.mWindowsAdapter.Site.GetService<IComponentChangeService>(true);
			this.mComponentChangeService.ComponentChanged += new ComponentChangedEventHandler(OnComponentChanged);
			this.mUIService = this.mWindowsAdapter.Site.GetService<System.Windows.Forms.Design.IUIService>(true);
			this.mContextHelperService = this.mWindowsAdapter.Site.GetService<Torrovio.RaltaRix.Services.IContextHelperService>(true);
		}

		#endregion

		#region Overridden from ControlDesigner

		protected virtual void OnComponentChanged(object sender, ComponentChangedEventArgs e)
		{
			if (e.Component == this.mWindowsAdapter)
			{
				// Only changes to the Path property of this adapter are handled; changes to other
				// members or other components are ignored.
				if (e.Member is System.ComponentModel.PropertyDescriptor && e.Member.Name == "Path")
				{
					// This is a reference comparison, so the same ExpandableFilePath instance
					// reported as both old and new value is skipped.
					if (e.OldValue == e.NewValue)
						return;

					string error = null;
					ExpandableFilePath filePath = e.NewValue as ExpandableFilePath;
					if (filePath != null && !filePath.IsEmpty)
					{
						if (this.mWindowsAdapter.ResolvePath)
						{
							string workingDir = this.mWindowsAdapter.WorkingDirectory;
							string targetPath = this.mWindowsAdapter.TargetPath;
							string args = this.mWindowsAdapter.Arguments;
							WindowsProcessStartMethod method = this.mWindowsAdapter.StartMethod;

							string cid = this.mContextHelperService.GetContextId(this.mWindowsAdapter.UniqueId.ToString());
							// The file-existence check is skipped when the context helper returns
							// a context ID for this adapter, and it runs only when that ID is null
							// or empty.
							bool checkFileExists = string.IsNullOrEmpty(cid);

							// The adapter is updated only on success; on failure error is set and
							// the reset branch below runs.
							if (ResolveWindowsPathProperties(ref filePath, ref workingDir, ref method, ref targetPath, ref args, ref error, checkFileExists))
							{
								this.mWindowsAdapter.Path = filePath;
								this.mWindowsAdapter.WorkingDirectory = workingDir;
								this.mWindowsAdapter.TargetPath = targetPath;
								this.mWindowsAdapter.Arguments = args;
								this.mWindowsAdapter.StartMethod = method;
							}
						}
					}
					else
						error = "Path cannot be null or empty.";

					if (error != null)
					{
						// On error Path is replaced with an empty ExpandableFilePath and
						// WorkingDirectory is cleared, so a failed value is not kept.
						this.mUIService.ShowError(error);
						this.mWindowsAdapter.Path = new ExpandableFilePath(string.Empty);
						this.mWindowsAdapter.WorkingDirectory = null;
					}
				}
			}
		}

		#endregion 

		#region Protected Interface

		/// <summary>
		/// The caller must pass error as null, because the result is computed as error == null and
		/// a non-null value on entry gives false even on success. When checkFileExists is true and
		/// the file is neither present as given nor found by SHLWAPI.PathFindOnPath, the method
		/// fails at once. Otherwise path.FilePath takes the buffer's value: the match
		/// PathFindOnPath wrote there, or the original text when the file exists or the check is
		/// skipped.
		/// </summary>
		public static bool ResolveWindowsPathProperties(ref ExpandableFilePath path, ref string workingDir, ref WindowsProcessStartMethod startMethod, ref string targetPath, ref string arguments, ref string error, bool checkFileExists = true)
		{
			int nBufferSize = 1024;
			StringBuilder sb = new StringBuilder(path.FilePath, nBufferSize);
			if (checkFileExists && !System.IO.File.Exists(path.FilePath) && !SHLWAPI.PathFindOnPath(sb, null))
			{
				error = $"Could not resolve path {path}.";
				return false;
			}

			path.FilePath = sb.ToString();
			string ext = Path.GetExtension(path.FilePath);
			
			#region Only set working folder, if it's not a batch file
			
			// The extension is trimmed and lower-cased. For example, "Report.PDF" becomes ".pdf"
			// and takes the association branch, while "tool.exe" or a path with no extension
			// (Path.GetExtension gives "") takes the else branch, which sets the working folder.
			ext = ext?.Trim().ToLower();
			if (ext != null && ext != "" && ext != ".exe" && ext != ".bat" && ext != ".cmd")
			{
				sb = new StringBuilder(nBufferSize);
				// This looks up the executable registered for the extension's "open" verb. Success
				// needs both a positive nBufferSize after the call and a non-empty buffer; then
				// the document is started with the Start method, and the arguments and working
				// folder are cleared.
				SHLWAPI.AssocQueryString(ASSOCF.NONE, ASSOCSTR.EXECUTABLE, ext, "open", sb, ref nBufferSize);
				if (nBufferSize > 0 && sb.Length > 0)
				{
					targetPath = sb.ToString();
					startMethod = WindowsProcessStartMethod.Start; // this version starts the document and follows the program it launches, targetPath
					arguments = null;
					workingDir = null;
				}
				else
					error = "Unable to retrieve file association for extension " + ext + ".";
			}
			else
				workingDir = Path.GetDirectoryName(path.FilePath);

			#endregion 

			return (error == null);
		}
		#endregion
	}
}
