/*
 * Plain data shapes for X-ray. A change set carries a dictionary-reload flag, removed ghost ids
 * and per-ghost attribute removals; the saved configuration state carries an enabled flag,
 * frameworks and adapter checksums.
 */
using Newtonsoft.Json;
using RaltaRix;
using Torrovio.Xray.Cryptography;
using System.Collections.Generic;

namespace Torrovio.Xray
{
    public class XrayChangeSet
    {
        public bool ReloadTad { get; set; }

        public List<int> RemovedGhostTorrovioIds { get; private set; } = new List<int>();

        public List<GhostChange> GhostChanges { get; private set; } = new List<GhostChange>();
    }

    public class GhostChange
    {
        public int TorrovioId { get; set; }

        /// <summary>
        /// Has no initializer, so it stays null unless a list is assigned.
        /// </summary>
        public List<string> AttributeNamesToRemove { get; set; }
    }


    public class XrayConfigState
    {
        [System.ComponentModel.DefaultValue(false)]
        public bool Enabled { get; set; } = true;

        public List<XrayFramework> Frameworks { get; set; } = new List<XrayFramework>();

        public Dictionary<string, string> AdapterChecksums { get; set; } = new Dictionary<string, string>();
    }
}
