/*
 * Treats a component as valid only when it implements IMatchControl; any other component, and
 * null, gives false.
 */
using Torrovio.Container.Design.Services;
using Torrovio.RaltaRix;

namespace Torrovio.Applications.Design.Services
{
    [Service(typeof(IPriorityMemberFinderHelper))]
    public class PriorityMemberFinderHelper : IPriorityMemberFinderHelper
    {
        public PriorityMemberFinderHelper()
        {
        }

        // The conditions are read from the controls of an application.
        public bool IsValidControl(System.ComponentModel.IComponent control)
        {
            return control is global::RaltaRix.Adapters.IMatchControl;
        }
    }
}
