/*
 * Resolves an application name and element name to a recorded UIElement. Initialize must run first
 * to set the recording; GetElement throws until it has. Matching runs in three stages over the
 * recorded user actions: an exact Id or Name match, then a match against Id or Name with
 * punctuation stripped, and finally a hierarchy search that ignores the app name. Only the first
 * two stages can report a transition.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Torrovio.RaltaRix;
using Torrovio.Design;
using Torrovio.RASL.Design.Recording.Models;
using Torrovio.Shared;

namespace Torrovio.RASL.Design.Recording.Services
{
    [Service(typeof(IRecordingImportSession), ServiceType.LOCAL)]
    public class RecordingImportSession : IRecordingImportSession
    {
        private RecordingImportModel mRecording;
        private readonly ILogger mLogger;

        public RecordingImportSession(ILogger logger)
        {
            mLogger = logger;
        }

        public void Initialize(RecordingImportModel recording)
        {
            // Null is rejected here so later lookups can rely on a loaded recording.
            this.mRecording = recording ?? throw new ArgumentNullException(nameof(recording));  
        }

        public UIElement GetElement(string appName, string elementName, out bool causesTransition)
        {
            if (String.IsNullOrWhiteSpace(appName))
                throw new ArgumentNullException(nameof(appName));

            if (String.IsNullOrWhiteSpace(elementName))
                throw new ArgumentNullException(nameof(elementName));

            if (mRecording == null)
                throw new ApplicationException("Recording not loaded.");
            // Defaults to false, so the hierarchy fallback, which has no user action, reports no
            // transition.
            causesTransition = false;
            // AppName is a case-insensitive substring match, so "Note" matches "Notepad", while
            // the element name must equal Id or Name, ignoring case.
            var element = mRecording.UserActions.FirstOrDefault(e =>
                e.UIElement.AppName.Contains(appName, StringComparison.CurrentCultureIgnoreCase) &&
                (elementName.Equals(e.UIElement.Id, StringComparison.CurrentCultureIgnoreCase) ||
                elementName.Equals(e.UIElement.Name, StringComparison.CurrentCultureIgnoreCase)));
            if (element == null)
            {
                // Only the recorded side is stripped of non-alphanumeric characters, so a recorded
                // Id "btn-ok" matches "btnok", but a requested "btn-ok" does not match here.
                element = mRecording.UserActions.FirstOrDefault(e =>
                    e.UIElement.AppName.Contains(appName, StringComparison.CurrentCultureIgnoreCase) &&
                    (elementName.Equals(System.Text.RegularExpressions.Regex.Replace(e.UIElement.Id, @"[^a-zA-Z0-9]", ""), StringComparison.CurrentCultureIgnoreCase) ||
                    elementName.Equals(System.Text.RegularExpressions.Regex.Replace(e.UIElement.Name, @"[^a-zA-Z0-9]", ""), StringComparison.CurrentCultureIgnoreCase)));
            }
            if (element == null)
            {
                // This fallback searches all applications' hierarchies, and causesTransition stays
                // false.
                return FindUIElement(elementName, mRecording.UserActions.Select(ue=>ue.UIElement).ToList());
            }
            causesTransition = element!=null?element.CausesTransition:false;
            return element?.UIElement;
        }
        /// <summary>
        /// Returns the first hierarchy item that matches. If there is none and the name ends in a
        /// digit, it drops that digit and retries, so "Button12" becomes "Button1", then "Button".
        /// The error is logged only for the final trimmed name.
        /// </summary>
        private UIElement FindUIElement(string elementName, List<UIElement> uiElements)
        {
            foreach (var root in uiElements)
            {
                foreach (var item in root.Hierarchy)
                {
                    if (CheckForSpecialCharacters(elementName, item))
                        return item;
                }
            }
            if (System.Text.RegularExpressions.Regex.IsMatch(elementName, @"\d$"))
            {
                string elementWithoutLastDigit = elementName.Substring(0, elementName.Length - 1);
                return FindUIElement(elementWithoutLastDigit, uiElements);
            }
            mLogger.LogError<RecordingImportSession>(StudioLoggerConsts.AI, $"FindUIElement Unable to find UIElement for elementName: {elementName}");
            return null;
        }

        /// <summary>
        /// Compares Id and Name under the invariant culture, first as they are and then stripped of
        /// non-alphanumerics; the requested name is never stripped.
        /// </summary>
        private bool CheckForSpecialCharacters(string name, UIElement element)
        {
            if (element.Id.Equals(name, StringComparison.InvariantCultureIgnoreCase) ||
                element.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                return true;
            var elementId = System.Text.RegularExpressions.Regex.Replace(element.Id, @"[^a-zA-Z0-9]", "");
            var elementName = System.Text.RegularExpressions.Regex.Replace(element.Name, @"[^a-zA-Z0-9]", "");
            if (elementId.Equals(name, StringComparison.InvariantCultureIgnoreCase) ||
                elementName.Equals(name, StringComparison.InvariantCultureIgnoreCase))
                return true;
            return false;
        }

    }
}
