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
    }
}
