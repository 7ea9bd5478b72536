/*
 * Opens and closes a WPF combo box; the attribute supplies its normalized event name.
 */
namespace RaltaRix.Adapters.DotNet.WPF.Targets
{
	[NormalizedEventsName("WPF Combo Box")]
	public interface IWPFComboBoxTarget
	{
		void Open();
		void Close();
	}
}
