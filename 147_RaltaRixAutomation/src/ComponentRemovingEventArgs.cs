/*
 * Carries the identity and name of a component about to be removed; a handler can set Cancel to
 * stop the removal.
 */
using System;
using RaltaRix.Design;
using RaltaRix.Diagnostics;
using System.ComponentModel.Design;
using RaltaRix.Utils;
using System.Windows.Forms;
using System.Collections.Concurrent;

namespace RaltaRix.Automation
{
    public class ComponentRemovingEventArgs : EventArgs
    {
        public ComponentRemovingEventArgs(ComponentIdentity uniqueId, string name)
        {
            UniqueId = uniqueId;
            Name = name;
        }

        public bool Cancel { get; set; }

        public readonly ComponentIdentity UniqueId;
        public readonly string Name;
    }
}
