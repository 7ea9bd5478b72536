/*
 * Where a value is read from: a method, a property or event arguments; None comes last, so the
 * zero default is Method.
 */
namespace RaltaRix.Adapters
{
	public enum ValueSource
	{
		Method=0,
		Property,
		EventArgs,
		None
	}
}
