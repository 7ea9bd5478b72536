/*
 * Immutable description of one control to find by accessible role and name, with the action to run
 * on it and whether it may be absent. The shorter constructor makes the control required.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;

namespace Torrovio.RpaService.Scheduler.Configuration
{
    [DebuggerDisplay("{Type} - {Name} - optional = {Optional}")]
    public class MatchControl
    {
        public MatchControl(AccessibleRole type, string name, IControlAction action)
            : this(type, name, false, action)
        {
        }

        public MatchControl(AccessibleRole type, string name, bool optional, IControlAction action)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                throw new ArgumentNullException("name");
            }

            Type = type;
            // The name is stored trimmed, so " OK " becomes "OK"; null or blank names are rejected
            // above.
            Name = name.Trim();
            Optional = optional;
            Action = action;
        }

        public AccessibleRole Type { get; private set; }

        public string Name { get; private set; }

        public bool Optional { get; private set; }

        public IControlAction Action { get; private set; }
    }
}
