/*
 * Describes one application in a recording import by identity, name, path, technology and
 * automations; Automations starts null.
 */
using System.Collections.Generic;
using RaltaRix.Design;

namespace Torrovio.RASL.Design.Recording.Models;

public class RecordingApplicationModel
{
    public ComponentIdentity Id { get; set; }
    public string Name { get; set; }
    public string Path { get; set; }
    public TechnologyType Technology { get; set; }
    public List<AutomationModel> Automations { get; set; }
}
