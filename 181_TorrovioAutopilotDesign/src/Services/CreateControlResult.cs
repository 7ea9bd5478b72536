/*
 * Result of creating a control: its identity, its name, and whether it already existed.
 */
using RaltaRix.Design;

namespace Torrovio.Autopilot.Design.Services;

public class CreateControlResult
{
	public ComponentIdentity Id { get; set; }
	
	public string ControlName { get; set; }
	
	public bool AlreadyExisted { get; set; }
}
