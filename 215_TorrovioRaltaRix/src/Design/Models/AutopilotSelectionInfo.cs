/*
 * Describes a block selection: a read-only flag, the block count, a screen point and the selected
 * block part IDs.
 */
using System.Collections.Generic;
using System.Drawing;

namespace Torrovio.RaltaRix.Design.Models;

public class AutopilotSelectionInfo
{
    public bool IsReadOnly { get; set; }

    public int SelectedBlockCount { get; set; }

    public Point ScreenPoint { get; set; }

    public IEnumerable<int> SelectedBlockPartIds { get; set; }
}
