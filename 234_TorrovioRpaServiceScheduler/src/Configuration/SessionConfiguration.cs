/*
 * Holds one session configuration: its name, the versions it applies to, the session and user
 * types, a wait, and match sets that are added later. The version text is kept as given and also
 * parsed into Version objects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Torrovio.RpaService.Scheduler.Configuration
{
    [DebuggerDisplay("{Name} - {VersionString} - {Type} - {UserType} - Wait = {WaitMsecs}")]
    public class SessionConfiguration
    {
        public SessionConfiguration(string name, string version, SessionType type, SessionUserType userType, int waitMsecs)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            if (version == null)
            {
                throw new ArgumentNullException("version");
            }

            string[] split = version.Split(';');


            if (split.Length == 0)
            {
                throw new ArgumentNullException("version");
            }

            Name = name;
            VersionString = version;
            Versions = new List<Version>();
            // Each semicolon-separated part must parse as a System.Version. For example,
            // "1.2;3.4.5" yields two entries, while an empty part, as in "1.2;", makes the Version
            // constructor throw.
            split.ToList().ForEach(v => Versions.Add(new Version(v)));
            Type = type;
            UserType = userType;
            WaitMsecs = waitMsecs;
            // The capacity of 4 only presizes the list; any number of match sets can still be
            // added.
            MatchSets = new List<MatchSet>(4);
        }

        public string Name { get; private set; }

        public string VersionString { get; private set; }

        public List<Version> Versions { get; private set; }

        public SessionType Type { get; private set; }

        public SessionUserType UserType { get; private set; }

        public int WaitMsecs { get; private set; }

        public List<MatchSet> MatchSets { get; private set; }
    }
}
