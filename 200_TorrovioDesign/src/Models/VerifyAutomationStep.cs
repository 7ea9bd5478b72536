/*
 * Automation step whose RASL text starts empty rather than null.
 */
namespace Torrovio.Design.Models
{
    public class VerifyAutomationStep : BaseAutomationStep
    {
        public override string RASL { get; set; } = string.Empty;
    }
}
