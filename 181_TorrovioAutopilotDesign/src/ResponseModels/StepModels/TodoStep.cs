/*
 * Step holding a to-do description and a flag marking it complex.
 */
using Torrovio.Design.Models;

namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class TodoStep : BaseAutomationStep
{
    public string TodoDescription { get; set; }
    public bool IsComplex { get; set; }
}
