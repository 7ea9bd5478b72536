/*
 * Asks an object to refresh its visual style.
 */
namespace RaltaRix.Automation.Design
{
    public interface IStyleable
    {
        void UpdateStyle();
    }
}
