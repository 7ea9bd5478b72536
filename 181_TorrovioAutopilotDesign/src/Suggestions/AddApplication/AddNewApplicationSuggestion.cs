/*
 * A project suggestion labelled "Add application" with priority 107. When the user acts on it, it
 * resolves the add-application capability and runs it through the base class's ExecuteCapability.
 */
using Torrovio.Autopilot.Design.Capabilities.AddApplication;
using Torrovio.RaltaRix;
using Torrovio.Shared;

namespace Torrovio.Autopilot.Design.Suggestions.AddApplication
{
    [Service(typeof(IAddNewApplicationSuggestion), ServiceType.SingletonSupportingReset)]
    public class AddNewApplicationSuggestion(IDIProvider diProvider) : BaseSuggestion(diProvider), IAddNewApplicationSuggestion
    {
        public override string SuggestionText => "Add application";

        public override int Priority => 107;

        protected override void PerformAction()
        {
            // The capability is resolved when the action runs, not when the suggestion is built.
            IAddApplicationCapability addApplicationCapability = DIProvider.GetInstance<IAddApplicationCapability>();
            ExecuteCapability(addApplicationCapability);
        }
    }
}
