/*
 * Turns a screen point under the mouse into a model that describes the owning process's
 * executable, its arguments and rules for matching its top-level window, and highlights that
 * window. StartCapturing must be called first, because GetProcessIdentifierModel does nothing
 * while capturing is off. While the pointer stays over the top-level window that was last
 * reported, GetProcessIdentifierModel returns null. StopCapturing forgets that window and removes
 * the highlight. A window that belongs to the running process gets no model, and the highlight is
 * cleared instead.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Text.RegularExpressions;
using RaltaRix.Adapters;
using RaltaRix.Adapters.Windows;
using RaltaRix.Adapters.Windows.Models;
using RaltaRix.Diagnostics;
using RaltaRix.Utils.Extensions;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
    /// <summary>
    /// Service for identifying process information from UI elements.
    /// </summary>
    [Service(typeof(IProcessIdentifierService), ServiceType.UI, SupportedContainers.WPFDesigner | SupportedContainers.Studio)]
    public class ProcessIdentifierService : IProcessIdentifierService
    {
        /// <summary>
        /// Top-level handle that was last turned into a model. GetProcessIdentifierModel compares
        /// against it to skip repeats, and StopCapturing resets it.
        /// </summary>
        private nint mCurrentWindowHandle = IntPtr.Zero;
        private bool mIsCapturing;
        private readonly IWindowHelperService mWindowHelperService;
        private readonly IHighlighterService mHighlighterService;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="windowHelperService"></param>
        public ProcessIdentifierService(IWindowHelperService windowHelperService, IHighlighterService highlighterService)
        {
            this.mWindowHelperService = windowHelperService;
            this.mHighlighterService = highlighterService;
        }

        /// <inheritdoc />
        public bool StartCapturing()
        {
            // Returns true only when capturing was off before the call. A second call returns
            // false and leaves capturing on.
            var returnValue = mIsCapturing == false;
            mIsCapturing = true;

            return returnValue;
        }

        /// <inheritdoc />
        public ProcessIdentifierModel GetProcessIdentifierModel(Point point)
        {
            ProcessIdentifierModel returnValue = null;

            if (mIsCapturing)
            {
                // The window under the point supplies the executable and command line. Its owning
                // ancestor is the window that is remembered, highlighted and matched.
                var wndAtPoint = mWindowHelperService.WindowFromPoint(point);
                var ancestor = mWindowHelperService.GetOwningAncestor(wndAtPoint);

                // A zero handle means nothing usable is there. An ancestor equal to
                // mCurrentWindowHandle means the same top-level window as last time, so null is
                // returned and the highlight is left as it is.
                if ((wndAtPoint != IntPtr.Zero) &&
                    (ancestor != IntPtr.Zero) &&
                    (ancestor != mCurrentWindowHandle))
                {
                    returnValue = GetModelInternal(wndAtPoint, ancestor);
                }
            }

            return returnValue;
        }

        /// <inheritdoc />
        public void StopCapturing()
        {
            mIsCapturing = false;
            // Clearing the handle lets the same window be reported again after the next
            // StartCapturing.
            mCurrentWindowHandle = IntPtr.Zero;
            mHighlighterService.Unhighlight();
        }

        /// <summary>
        /// Gets the executable path and command line arguments for a window
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <param name="exePath">Exe path</param>
        /// <param name="arguments">Command line</param>
        /// <param name="processId">process id</param>
        /// <returns>returns true if successfull</returns>
        private bool GetExeAndArgumentText(nint hWnd, out string exePath, out string arguments, out int processId)
        {
            var returnValue = false;
            var methodName = nameof(ProcessIdentifierService) + "." + nameof(GetExeAndArgumentText);
            string cmdLine;
            arguments = null;

            // exePath and processId come straight from the helper. arguments stays null on
            // failure, and also when nothing follows the executable.
            if (!mWindowHelperService.GetExeAndCmdLine(hWnd, out exePath, out cmdLine, out processId))
            {
                Diagnostic.TraceError($"{methodName}: Unable to retrieve exe and command line from window handle {(long)hWnd:X8}");
            }
            else
            {
                returnValue = true;

                // Takes the executable token at the start of the command line: either a
                // double-quoted run with no inner quote, or a run of non-whitespace. For
                // "C:\a\x.exe" -f "b c" the match is the quoted path, and the trimmed remainder is
                // -f "b c".
                var match = Regex.Match(cmdLine, @"^(""[^""]+""|\S+)");

                if (match.Success)
                {
                    var args = cmdLine.Substring(match.Length).Trim();

                    if (!string.IsNullOrEmpty(args))
                    {
                        // If the text still contains a double quote after RemoveQuotes, the
                        // untouched trimmed text is kept. Otherwise the stripped text is stored.
                        var lessStringQuotes = args.RemoveQuotes();
                        arguments = lessStringQuotes.Contains('\"') ? args : lessStringQuotes;
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Get a list of match rules
        /// </summary>
        /// <param name="hWnd">Window handle</param>
        /// <returns>a list of match rules</returns>
        private IList<ProcessIdentifierMatchRule> GetMatchRulesForWindow(nint hWnd)
        {
            // The title is requested with a maximum length of 256.
            var windowText = mWindowHelperService.GetWindowText(hWnd, 256);
            var winClassName = mWindowHelperService.GetWindowClassName(hWnd);

            // Two rules are built, title first and class name second, each carrying the window's
            // current text as its match text.
            var windowTextRule = new ProcessIdentifierMatchRule
            {
                Name = "Window Title",
                TextMatchData = new TextMatchData
                {
                    Text = windowText
                }
            };

            var winClassNameRule = new ProcessIdentifierMatchRule
            {
                Name = "Class Name",
                TextMatchData = new TextMatchData
                {
                    Text = winClassName
                }
            };

            return new List<ProcessIdentifierMatchRule> { windowTextRule, winClassNameRule };
        }

        /// <summary>
        /// Handle mouse over Studio
        /// </summary>
        /// <param name="processId">Process id</param>
        /// <returns>returns true if the mouse is over studio</returns>
        [ExcludeFromCodeCoverage]
        private bool HandleStudioMouseOver(int processId)
        {
            var returnValue = false;

            // A match with the running process's id means the pointer is over this application
            // itself.
            if (processId == System.Diagnostics.Process.GetCurrentProcess().Id)
            {
                //The studio takes the top - level window, so we don't need to suppress the highlighter when hovering automatically
                //as this wont happen while the studio is in focus.
                returnValue = true;
                mHighlighterService.Unhighlight();
            }

            return returnValue;
        } 

        /// <summary>
        /// Internal implementation to get a model.
        /// </summary>
        /// <param name="hWndAtPoint">Window handle of where you clicked</param>
        /// <param name="hWndToplevel">Original window handle</param>
        /// <returns>process identifier model if successful</returns>
        private ProcessIdentifierModel GetModelInternal(nint hWndAtPoint, nint hWndToplevel)
        {
            ProcessIdentifierModel returnValue = null;

            // If the executable lookup fails, null is returned, and neither the highlight nor
            // mCurrentWindowHandle changes.
            if (GetExeAndArgumentText(hWndAtPoint, out var exePath, out var arguments, out var processId))
            {
                if (!HandleStudioMouseOver(processId))
                {
                    // Stored before the model is built, so the next call over the same top-level
                    // window is skipped.
                    mCurrentWindowHandle = hWndToplevel;

                    returnValue = new ProcessIdentifierModel
                    {
                        Enabled = true,
                        ExePath = exePath,
                        Arguments = arguments,
                        MatchRules = GetMatchRulesForWindow(hWndToplevel)
                    };

                    // The highlight covers the top-level window's screen rectangle, not only the
                    // child under the point.
                    mHighlighterService.Highlight(mWindowHelperService.GetScreenRectangle(hWndToplevel));
                }
            }

            return returnValue;
        }
    }
}
