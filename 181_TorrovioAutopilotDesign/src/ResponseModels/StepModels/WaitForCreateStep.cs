/*
 * Application step with no extra fields; only its type distinguishes it.
 */
namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class WaitForCreateStep : BaseApplicationStep
{
    
}
