/*
 * Names the capabilities offered as context actions.
 */
namespace Torrovio.Autopilot.Design
{
    public enum ContextActionCapability
    { 
        UpdateAutomation,
        GenerateUnitTest
    }
}
