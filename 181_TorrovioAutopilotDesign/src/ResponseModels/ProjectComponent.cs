/*
 * Holds a component's name, identities and task type; all four are set once in the constructor and
 * can't be changed afterwards.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.ResponseModels
{
  public class ProjectComponent
  {
    public ProjectComponent(string name, ComponentIdentity componentId, ComponentTaskType componentType, ComponentIdentity designerId)
    {
      this.Name = name;
      this.ComponentId = componentId;
      this.ComponentType = componentType;
      this.DesignerId = designerId;
    }

    public string Name { get; }
    public ComponentIdentity ComponentId { get; }
    public ComponentTaskType ComponentType { get; }
    public ComponentIdentity DesignerId { get; }
  }
}
