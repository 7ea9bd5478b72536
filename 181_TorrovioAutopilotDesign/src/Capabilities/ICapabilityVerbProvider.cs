/*
 * Gives a capability three verb forms, so messages about its action can be worded to fit present,
 * in-progress or completed states.
 */
namespace Torrovio.Autopilot.Design.Capabilities
{
    public interface ICapabilityVerbProvider
    {
        /// <summary>
        /// Returns the present tense verb describing the action the capability is designed to execute
        /// </summary>
        string PresentTenseVerb { get; }

        /// <summary>
        /// Returns the present progressive verb describing the action the capability is designed to execute
        /// </summary>
        string PresentProgressiveVerb { get; }

        /// <summary>
        /// Returns the past tense verb describing the action the capability is designed to execute
        /// </summary>
        string PastTenseVerb { get; }
    }
}
