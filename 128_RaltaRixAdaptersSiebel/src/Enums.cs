/*
 * Defines the kinds of Siebel controls an adapter reports and the two navigation styles.
 */
namespace RaltaRix.Adapters.Siebel
{
	public enum SiebelControlType
	{
		Checkbox,
		Combo,
		Currency,
		Date,
		Mvg,
		Number,
		Picklist,
		Radio,
		Select,
		Text,
		Textarea,
		Utcdatetime,
		datetime
	}
	public enum SiebelNavStyle { Tab, Select }
}
