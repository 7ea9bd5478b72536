using System;
using System.Collections.Generic;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Studio.Services
{
    /// <summary>
    /// The studio's "processing" messages, shown by the status bar: each message shown is stacked there, and a clear
    /// takes the newest off (a forced clear takes them all). Messages shown between BeginGroup and EndGroup carry
    /// the group's id, and ending the group clears them together. ShowAndClear shows the message while its action runs.
    /// </summary>
    [Service(typeof(IProcessingIndicator), ServiceType.Singleton, SupportedContainers.Studio)]
    public class ProcessingIndicator : IProcessingIndicator
    {
        private readonly object mLock = new object();
        private readonly List<string> mGroups = new List<string>();

        public event IndicatorEventHandler ShowIndicator;

        public event ClearIndicatorEventHandler ClearIndicator;

        public void Show(string message)
        {
            Show(message, false);
        }

        public void Show(string message, bool blocking)
        {
            ShowIndicator?.Invoke(this, new IndicatorEventArgs(message, blocking, CurrentGroup));
        }

        public void ShowAndClear(string message, Action action)
        {
            ShowAndClear(message, action, false);
        }

        public void ShowAndClear(string message, Action action, bool blocking)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            Show(message, blocking);
            try
            {
                action();
            }
            finally
            {
                Clear();
            }
        }

        public void Clear()
        {
            Clear(false);
        }

        public void Clear(bool forceClear)
        {
            ClearIndicator?.Invoke(this, forceClear ? new ClearIndicatorEventArgs(true, null) : ClearIndicatorEventArgs.Empty);
        }

        public string BeginGroup()
        {
            var groupId = Guid.NewGuid().ToString();
            lock (mLock)
            {
                mGroups.Add(groupId);
            }
            return groupId;
        }

        public void EndGroup(string groupId)
        {
            if (string.IsNullOrEmpty(groupId))
            {
                throw new ArgumentNullException(nameof(groupId));
            }

            lock (mLock)
            {
                mGroups.Remove(groupId);
            }
            ClearIndicator?.Invoke(this, new ClearIndicatorEventArgs(false, groupId));
        }

        // The group opened last and not yet ended; null outside any group.
        private string CurrentGroup
        {
            get
            {
                lock (mLock)
                {
                    return mGroups.Count > 0 ? mGroups[mGroups.Count - 1] : null;
                }
            }
        }
    }
}
