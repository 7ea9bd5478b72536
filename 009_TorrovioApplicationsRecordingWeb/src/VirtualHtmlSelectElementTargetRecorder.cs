/*
 * Records select-element values by adding "SelectedIndexChanged" to the base recorder's
 * value-check and monitored event lists.
 */
using Torrovio.Applications.Recording.Recorders;
using System.Collections.Generic;
using System.Linq;

namespace Torrovio.Applications.Recording.Web.Recorders;

public class VirtualHtmlSelectElementTargetRecorder : GenericValueRecorder
{
    /// <summary>
    /// Append keeps the base events first and does not remove a duplicate if the base already lists
    /// this event.
    /// </summary>
    public override IEnumerable<string> CheckValueEvents => base.CheckValueEvents.Append("SelectedIndexChanged");
    public override IEnumerable<string> MonitoredEvents => base.MonitoredEvents.Append("SelectedIndexChanged");
}
