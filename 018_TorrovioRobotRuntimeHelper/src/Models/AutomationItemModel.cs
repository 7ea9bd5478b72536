/*
 * Holds one automation entry (its name, id, Automator and an optional container) and builds a
 * display label from them.
 */
using Torrovio.Core.Shared.ViewModels;
using RaltaRix.Automation;

namespace Torrovio.RobotRuntimeHelper.Models
{
    public class AutomationItemModel : ModelBindableBase
    {
        public string Name { get; set; }
        public string Id { get; set; }
        public Automator Automator { get; set; }

        public string ContainerName { get; set; }

        public string DisplayName
        {
            get
            {
                // A null, empty or whitespace-only container counts as none, so container "Mail"
                // with name "Send" gives "Mail.Send".
                if (string.IsNullOrWhiteSpace(ContainerName))
                {
                    return Name;
                }
                return ContainerName + "." + Name;
            }
        }

    }
}
