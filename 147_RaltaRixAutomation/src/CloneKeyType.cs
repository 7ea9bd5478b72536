/*
 * Kinds of clone key, with fixed numeric values from Normal at 0 to Static at 3.
 */
namespace RaltaRix.Automation
{
	public enum CloneKeyType
	{
		Normal = 0,
		Smart = 1,
		Tokenized = 2,
		// The key type the RASL key restoration gives a key whose type its text does not name.
		Static = 3,
	}
}
