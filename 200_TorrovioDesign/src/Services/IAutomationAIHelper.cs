using RaltaRix.Design;

namespace Torrovio.Design.Services
{
    /// <summary>The Automation AI Helper service contract.</summary>
    public interface IAutomationAIHelper
    {
        /// <summary>Gets the design component method json.</summary>
        /// <param name="designCompId">The design comp identity.</param>
        /// <returns>A design component method output json.</returns>
        string GetDesignComponentMethodJson(ComponentIdentity designCompId);

        /// <summary>Gets the design component hierarchy json.</summary>
        /// <param name="designCompId">The design comp identity.</param>
        /// <returns>A design component hierarchy output json.</returns>
        string GetDesignComponentHierarchyJson(ComponentIdentity designCompId);

        /// <summary>Gets the designer component matched controls hierarchy json.</summary>
        /// <param name="designCompId">The design comp identity.</param>
        /// <returns>A design component hierarchy output json of matched controls.</returns>
        string GetDesignComponentMatchedControlsHierarchyJson(ComponentIdentity designCompId);

        /// <summary>Gets the design component json.</summary>
        /// <param name="designCompId">The design comp identity.</param>
        /// <returns>A design component output json.</returns>
        string GetDesignComponentJson(ComponentIdentity designCompId);

        /// <summary>Gets the entry point method description.</summary>
        /// <param name="automationId">The automation identity.</param>
        /// <param name="asAppMethod">Indicator if the entry point method is an app method.</param>
        /// <returns>The entry point method description.</returns>
        string GetEntryPointMethodDescription(ComponentIdentity automationId, bool asAppMethod);

        /// <summary>Gets the entry point method description.</summary>
        /// <param name="rasl">The automation rasl.</param>
        /// <returns>The entry point method description.</returns>
        string GetEntryPointMethodDescription(string rasl);
    }
}
