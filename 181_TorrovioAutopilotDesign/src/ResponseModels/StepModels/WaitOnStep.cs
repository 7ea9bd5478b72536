/*
 * Application step carrying an application method step as its setup.
 */
namespace Torrovio.Autopilot.Design.ResponseModels.StepModels;

public class WaitOnStep : BaseApplicationStep
{
    public ApplicationMethodStep SetupStep { get; set; }
}
