/*
 * Bundles an automation's name, RASL text, summary, review notes and reasoning with its identity.
 * It also carries whether it should be created under an application and any durable memory writes;
 * that list starts empty.
 */
using RaltaRix.Design;
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class ComputerUseResponse
  {
    public string AutomationName { get; set; }
    public string Rasl { get; set; }
    public string AutomationSummary { get; set; }
    public string CodeReviewNotes { get; set; }
    public string Reasoning { get; set; }
    public ComponentIdentity AutomationId { get; set; }
    public bool ShouldCreateUnderApplication { get; set; }
    public List<DurableMemoryWrite> DurableMemoryWrites { get; set; } = new List<DurableMemoryWrite>();
  }
}
