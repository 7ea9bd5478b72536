/*
 * Named group of control matches tied to a logon mode. It carries the statuses to report on
 * success and on failure, an enabled flag and a wait in milliseconds. Only the name is validated;
 * the other values are stored as given.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Torrovio.RpaService.Scheduler.Configuration
{
    [DebuggerDisplay("{Name} - {Mode} - Enabled = {Enabled} - Wait = {WaitMsecs} - Match Count = {MatchControls.Count}")]
    public class MatchSet
    {
        public MatchSet(string name, LogonMode mode, MatchStatus onSuccess, MatchStatus onFailure, bool enabled, int waitMsecs)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            Name = name;
            Mode = mode;
            OnSuccess = onSuccess;
            OnFailure = onFailure;
            Enabled = enabled;
            WaitMsecs = waitMsecs;
            // The list starts empty and is filled after construction: the setter is private, but
            // the list itself can still be changed.
            MatchControls = new List<MatchControl>();
        }

        public string Name { get; private set; }

        public LogonMode Mode { get; private set; }

        public MatchStatus OnSuccess { get; private set; }

        public MatchStatus OnFailure { get; private set; }

        public bool Enabled { get; private set; }

        public int WaitMsecs { get; private set; }

        public List<MatchControl> MatchControls { get; private set; }
    }
}
