/*
 * Pairs one Xray database file name with the ghosts loaded from it; Ghosts starts as an empty
 * list.
 */
using System.Collections.Generic;
using Torrovio.Xray;

namespace Torrovio.Applications.Metrics.Models
{
    public class GhostListModel
    {
        public string XrayDbFileName { get; set; }
        public List<Ghost> Ghosts { get; set; } = new List<Ghost>();
    }
}
