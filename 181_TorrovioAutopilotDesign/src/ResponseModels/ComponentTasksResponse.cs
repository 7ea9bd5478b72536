/*
 * Groups a goal summary with its ordered component tasks and the durable memory writes that go
 * with them; both lists start empty.
 */
using System.Collections.Generic;

namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class ComponentTasksResponse
  {
    public string GoalSummary { get; set; }
    public List<ComponentTask> ComponentTasks { get; set; } = new List<ComponentTask>();
    public List<DurableMemoryWrite> DurableMemoryWrites { get; set; } = new List<DurableMemoryWrite>();
  }
}
