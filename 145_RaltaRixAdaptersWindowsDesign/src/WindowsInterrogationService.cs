/*
 * Interrogation service for WindowsAdapter instances. It checks the adapter's Path before handing
 * off to the base InterrogationService. Start fails, with an optional error message, when Path is
 * empty. When the start method is not MonitorAll, the path must also name a file that exists as
 * given or can be found by SHLWAPI.PathFindOnPath.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;
using RaltaRix;
using RaltaRix.Utils;
using RaltaRix.Adapters.Design;
using System.Windows.Forms.Design;
using System.IO;
using System.Text;
using RaltaRix.Interop.External.Windows;

namespace RaltaRix.Adapters.Windows.Design
{
	/// <summary>
	/// Implementation of the interrogation service used by desktop adapters.
	/// </summary>
	public class WindowsInterrogationService : InterrogationService
	{
		private WindowsAdapter mAdapter;

		public WindowsInterrogationService(IAdapter adapter, IInterrogationTargetProvider provider)
			: base(adapter, provider)
		{
			// The base constructor runs before this cast, so a wrong adapter type fails only after
			// base construction.
			this.mAdapter = adapter as WindowsAdapter;
			if (this.mAdapter == null)
				throw new NotSupportedException("The WindowsInterrogationService can only support classes that inherit from WindowsAdapter.");
		}

		public override bool StartInterrogation(bool showForm, bool showErrors)
		{
			// Path is checked even for MonitorAll, so every start method needs a non-empty path.
			if (string.IsNullOrEmpty(this.mAdapter.Path))
			{
				if (showErrors)
					((IUIService)this.UIService).ShowError("The path property must be set in order to start interrogation.");

				return false;
			}

			/* Because the UseShellExecute property must be true in order to start processes without the .exe extension, we can't start a process in suspended mode .
			 * If the application we are interrogating uses its own unconventional startup mode, the user will have to provide the executable name
			 * in the Path property. */
			if (this.mAdapter.StartMethod != WindowsProcessStartMethod.MonitorAll) // this version's start method that starts no program
			{
				int nBufferSize = 1024;
				StringBuilder sb = new StringBuilder((string)this.mAdapter.Path, nBufferSize);
				// Unlike ResolveWindowsPathProperties, the located path in sb is only used for
				// this check and is not written back to the adapter.
				if (!File.Exists((string)this.mAdapter.Path) && !SHLWAPI.PathFindOnPath(sb, null))
				{
					if (showErrors)
						((IUIService)this.UIService).ShowError("The path property must point to a valid file to start interrogation.");

					return false;
				}
			}

			return base.StartInterrogation(showForm, showErrors);
		}
	}
}
