/*
 * Holds a list of automation models together with a free-text reasoning string.
 */
using System.Collections.Generic;

namespace Torrovio.RASL.Design.Recording.Models
{
    public class AutomationAnalysis
    {
        public List<AutomationModel> Automations { get; set; } = new List<AutomationModel>();
  
        public string Reasoning { get; set; }
    }
}
