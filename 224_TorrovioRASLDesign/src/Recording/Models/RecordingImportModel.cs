/*
 * Groups the automations, user actions and applications to import; none of the lists are
 * initialised.
 */
using System.Collections.Generic;

namespace Torrovio.RASL.Design.Recording.Models;

public class RecordingImportModel
{ 
    public List<AutomationModel> Automations { get; set; }
    public List<UserAction> UserActions { get; set; }
    
    public List<RecordingApplicationModel> Applications { get; set; }
}
