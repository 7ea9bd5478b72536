/*
 * Holds the text fields shared by automation steps; the step number is a string, not an integer.
 */
using Newtonsoft.Json;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels
{
    public class BaseAutomationStep
    {
        public string StepType { get; set; }
        public string StepNumber { get; set; }
        public string StepName { get; set; }
        public string StepDescription { get; set; }
        public string RASL { get; set; }
    }
}
