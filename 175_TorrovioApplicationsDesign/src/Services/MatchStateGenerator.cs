/*
 * Snapshots a control tree as a match state tree. The root control becomes a RootMatchState and
 * each descendant becomes a MatchState added to its parent's state. Each node holds the control's
 * unique id as a string, with Matched set when the control's Target is not null.
 * AddChildMatchState recurses depth first, so the state tree is as deep as the control nesting.
 */
using RaltaRix.Adapters;
using RaltaRix.Adapters.Design;
using Torrovio.Core.ComponentServices;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Applications.Models;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IMatchStateGenerator))]
    public class MatchStateGenerator : IMatchStateGenerator
    {
        private readonly IComponentInfoService mComponentInfoService;

        public MatchStateGenerator(IComponentInfoService componentInfoService)
        {
            mComponentInfoService = componentInfoService;
        }

        public RootMatchState GenerateMatchState(IControl control)
        {
            if (control == null)
            {
                throw new System.ArgumentNullException(nameof(control));
            }

            var controlId = mComponentInfoService.GetUniqueId(control);
            bool hasMatched = control.Target != null;
            var matchState = new RootMatchState {CompId = controlId.ToString(), Matched = hasMatched};

            foreach (IControl childControl in control.Controls)
            {
                AddChildMatchState(matchState, childControl);
            }

            return matchState;
        }

        private void AddChildMatchState(MatchState parentState, IControl childControl)
        {
            var controlId = mComponentInfoService.GetUniqueId(childControl);
            bool hasMatched = childControl.Target != null;
            var matchState = new MatchState {CompId = controlId.ToString(), Matched = hasMatched};

            foreach (IControl childControl2 in childControl.Controls)
            {
                AddChildMatchState(matchState, childControl2);
            }

            // A child state is attached only after its own subtree is filled; for example, a
            // grandchild joins its MatchState before that state joins the root.
            parentState.AddChildMatchState(matchState);
        }
    }
}
