/*
 * Turns a session's durable memory writes into a string and works on the session's write list.
 * HarvestWrites and SynthesizeAutomationSignature return void and take that mutable IList, so
 * whatever effect they have lands in the list in place.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;

using Torrovio.Autopilot.Design.ResponseModels;
using Torrovio.Design.Models;
using Torrovio.AI;

namespace Torrovio.Autopilot.Design.Services;

public interface IDurableMemoryService
{
    string Serialize(IList<DurableMemoryWrite> durableMemory);

    void HarvestWrites(IList<DurableMemoryWrite> sessionDurableMemory, IList<DurableMemoryWrite> writes);

    void SynthesizeAutomationSignature(
        IList<DurableMemoryWrite> sessionDurableMemory,
        global::RaltaRix.Automation.IAutomator automator,
        string automationName);
}
