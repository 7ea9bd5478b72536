/*
 * Two settable timing values for dynamically populated combo boxes, grouped under the Combo Box
 * Dynamic event name.
 */
namespace RaltaRix.Adapters.Targets
{
    [NormalizedEventsName("Combo Box Dynamic")]
    public interface IComboBoxDynamicData
    {
        int ItemsPopulatedTimeout { get; set; }
        int AfterCollapseDelay { get; set;}
    }
}
