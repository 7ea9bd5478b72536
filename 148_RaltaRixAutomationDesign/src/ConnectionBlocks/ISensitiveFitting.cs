/*
 * Lets a fitting recompute its sensitivity, returning a bool result.
 */
namespace RaltaRix.Automation.Design.ConnectionBlocks
{
    public interface ISensitiveFitting
    {
        bool UpdateSensitivity();
    }
}
