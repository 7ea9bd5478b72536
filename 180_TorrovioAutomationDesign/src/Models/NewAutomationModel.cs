/*
 * Holds a single flag for whether an empty automation is included; it starts false.
 */
namespace Torrovio.Automation.Design.Models
{
    public class NewAutomationModel
    {



        public bool IncludeEmptyAutomation { get; set; } = false;

    }
}
