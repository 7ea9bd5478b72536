/*
 * Application step adding no fields, written by the converter's BaseApplicationStep case.
 */
namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class WaitForInputAllowedStep : BaseApplicationStep
{
    
}
