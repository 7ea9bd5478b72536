using System;
using System.Collections.Generic;
using System.ComponentModel;
using RaltaRix.Adapters.Web.WebBase.Targets;

namespace RaltaRix.Adapters.Web.WebBase.Controls
{
    /// <summary>
    /// The control of a browser's download manager: it waits for the downloads that a set of steps starts.
    /// </summary>
    [DesignerCategory("Code")]
    [ToolboxItem(false)]
    public class DownloadManager : MatchControl
    {
        protected override Type GetAllowedTargetType()
        {
            return typeof(VirtualBrowserDownloadManagerTarget);
        }

        /// <summary>
        /// Runs the setup steps and gathers the downloads started within startTime milliseconds.
        /// </summary>
        public List<DownloadItem> WaitForDownloadsToStart(int startTime, Action performSetup)
        {
            VirtualBrowserDownloadManagerTarget target = (VirtualBrowserDownloadManagerTarget)VerifyTarget();
            return target.WaitForDownloadsToStart(startTime, performSetup);
        }
    }
}
