/*
 * Describes a running process for the process selector UI, including resource figures and a tree
 * of child processes. IsSelected, IsMatch and ChildProcesses raise change notifications so bound
 * views refresh, while the other properties are plain auto-properties with no notification.
 * IsProcessMatch tests search text against the name, id and window title, and IsMatch holds the
 * match flag the view binds to. Two instances count as equal when their Id and Name agree.
 */
using Torrovio.Diagnostics.Common;
using System;
using System.Collections.ObjectModel;


namespace Torrovio.Diagnostics.ProcessService.Helpers
{
    /// <summary>
    /// Represents a process with additional information for UI display
    /// </summary>
    public class ProcessInfo : BaseNotifyPropertyChanged
    {
        public ProcessInfo()
        {
            // Starts as a match so every process counts as matching before any search is run;
            // setting the field directly raises no notification during construction.
            mIsMatch = true;
            // The child list is created empty, so callers can add children without a null check.
            ChildProcesses = new ObservableCollection<ProcessInfo>();
        }

        /// <summary>
        /// Name of the process
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// The window title of the process - if any
        /// </summary>
        public string WindowTitle { get; set; }

        /// <summary>
        /// The ID of the process
        /// </summary>
        public int Id { get; set; }

        ObservableCollection<ProcessInfo> mChildProcesses;
        /// <summary>
        /// The child processes of this process
        /// </summary>
        public ObservableCollection<ProcessInfo> ChildProcesses
        {
            get
            {
                return mChildProcesses;
            }
            set
            {
                mChildProcesses = value;
                RaisePropertyChanged("ChildProcesses");
            }
        }

        /// <summary>
        /// CPU usage of the process
        /// </summary>
        public int CPU { get; set; }
        /// <summary>
        /// Handle count of the process
        /// </summary>
        public int HandleCount { get; set; }
        /// <summary>
        /// Memory usage of the process
        /// </summary>
        public long Memory { get; set; }

        /// <summary>
        /// Is this process injected by Torrovio
        /// </summary>
        public bool IsTorrovioInjected { get; set; }
        /// <summary>
        /// Is this process a background process
        /// </summary>
        public bool IsBackgroundProcess { get; set; }

        bool mIsSelected = false;

        /// <summary>
        /// Is this process selected in the UI
        /// </summary>
        public bool IsSelected
        {
            get
            {
                return mIsSelected;
            }
            set
            {
                mIsSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        bool mIsMatch;
        /// <summary>
        /// Does this process match the search text in the process selector
        /// </summary>
        public bool IsMatch
        {
            get
            {
                return mIsMatch;
            }
            set
            {
                mIsMatch = value;
                RaisePropertyChanged("IsMatch");
            }
        }

        /// <summary>
        /// Determines whether the process matches the given search text
        /// </summary>
        /// <param name="searchText">Text to determine match</param>
        /// <returns>Return <see cref="bool"/></returns>
        public bool IsProcessMatch(string searchText)
        {
            // Name is searched case-insensitively; an empty searchText matches every process
            // because IndexOf returns 0 for an empty string.
            if (Name.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            // The id is matched as a substring of its decimal text; for example, a search for "23"
            // matches id 1234.
            if (Id.ToString().Contains(searchText))
            {
                return true;
            }

            // Without a window title, nothing else is left that could match.
            if (string.IsNullOrEmpty(WindowTitle))
            {
                return false;
            }

            if (WindowTitle.IndexOf(searchText, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            return false;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is ProcessInfo pi))
            {
                return false;
            }

            // WindowTitle and the resource figures play no part in equality.
            return (Id == pi.Id && Name == pi.Name);
        }

        public override string ToString()
        {
            return $"{Name} ({Id}) {WindowTitle}";
        }

        public override int GetHashCode()
        {
            return ToString().GetHashCode();
        }
    }
}
