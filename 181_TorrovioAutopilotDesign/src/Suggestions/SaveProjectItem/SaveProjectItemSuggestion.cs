/*
 * Offers to save the active design component by name. Choosing it passes DesignCompName to the
 * save-project-item capability and runs that capability through ExecuteCapability.
 */
using Torrovio.Autopilot.Design.Capabilities.Save.SaveProjectItem;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions.SaveProjectItem
{
    /// <inheritdoc cref="ISaveProjectItemSuggestion" />
    [Service(typeof(ISaveProjectItemSuggestion), ServiceType.Singleton)]
    public class SaveProjectItemSuggestion : BaseSuggestion, ISaveProjectItemSuggestion
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SaveProjectItemSuggestion"/> class.
        /// </summary>
        /// <param name="diProvider">The dependency injection provider.</param>
        public SaveProjectItemSuggestion(IDIProvider diProvider)
            : base(diProvider)
        {
        }

        /// <inheritdoc/>
        public string DesignCompName { get; set; }

        /// <inheritdoc/>
        public override string SuggestionText => "Save " + DesignCompName;

        /// <inheritdoc/>
        public override int Priority => DEFAULT_PRIORITY + 50;

        /// <inheritdoc/>
        protected override void PerformAction()
        {
            // The name is read when the action runs, so the value the factory set last is the one
            // saved. With a null name, the text reads "Save " and the capability receives null.
            // The priority of 150 sorts this after Save all (140).
            ISaveProjectItemCapability capability = DIProvider.GetInstance<ISaveProjectItemCapability>();
            capability.DesignCompName = DesignCompName;
            ExecuteCapability(capability);
        }
    }
}
