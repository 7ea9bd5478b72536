/*
 * Matches this plugin target against the control tree of the page hosted by its parent browser
 * window, but only when an idle match has been requested. OnMatch holds SyncRoot and checks that
 * the target is not disposed, is visible and has an attached InternetExplorerServer parent with a
 * document control. It then passes that document's control list to MatchPlugin. MatchPlugin asks
 * the matching service to match at each level and descends into child lists until this target
 * becomes attached. MatchOnIdle is always cleared on exit, so each request causes at most one
 * pass.
 */
using System;
using RaltaRix.Adapters.Windows.Targets;
using RaltaRix.Adapters.Windows;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using RaltaRix.Adapters.Targets;
using RaltaRix.Adapters.Design.Editors;
using Torrovio.Remoting;
using Torrovio.Remoting.Interfaces;
using Torrovio.Remoting.Client;
using RaltaRix.Adapters.Web;
using RaltaRix.Diagnostics;

namespace RaltaRix.Adapters.Java.Controls
{
    [Designer("RaltaRix.Adapters.Java.Design.JavaPluginDesigner,RaltaRix.Adapters.Java.Design", "RaltaRix.Adapters.Design.ITargetDesigner,RaltaRix.Adapters.Design")]
    [ToolboxBitmap(typeof(JavaPlugin))]
    public class JavaPlugin : Control
    {
        protected override void OnMatch(object sender, EventArgs e)
        {
            try
            {
                Diagnostic.TraceVerbose(TraceCategory.JAVA, Adapter, this, $"JavaPlugin.OnMatch - Enter - {WindowHelper.HwndToString(Handle)}, MatchOnIdle: {MatchOnIdle}, Visible: {Visible}, VisibleStyle: {WindowHelper.VisibleStyle(Handle)}");
                // The disposed check and the match run inside one locked block on SyncRoot, so
                // both happen under the same lock.
                lock (SyncRoot)
                {
                    if (!IsDisposed)
                    {
                        if (MatchOnIdle &&
                            Visible &&
                            Parent != null && Parent.IsAttached)
                        {
                            // Any other kind of parent, or a parent with no loaded document
                            // control, leaves the target unmatched for this pass.
                            InternetExplorerServer ie = Parent as InternetExplorerServer;
                            if (ie != null && ie.Document != null && ie.Document.Control != null)
                            {
                                MatchPlugin(ie.Document.Control.Controls);
                            }
                        }
                    }
                }
            }
            finally
            {
                // Cleared in the finally block, so a skipped pass or an exception during matching
                // still consumes the request.
                MatchOnIdle = false;
                Diagnostic.TraceVerbose(TraceCategory.JAVA, Adapter, this, $"JavaPlugin.OnMatch - Exit, {WindowHelper.HwndToString(Handle)}");
            }
        }

        private void MatchPlugin(ControlList controls)
        {
            if (controls != null)
            {
                MatchingService.MatchTarget(this, controls);
                // Once a match at this level attaches the target, the search stops. Otherwise each
                // child's list is searched depth first, in list order.
                if (!IsAttached)
                {
                    foreach (IControl subc in controls)
                    {
                        MatchPlugin(subc.Controls);
                    }
                }
            }
        }
    }
}
