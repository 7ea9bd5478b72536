/*
 * Handler signature for value change events, receiving ValueChangedEventArgs data.
 */
namespace RaltaRix.Automation
{
	public delegate void ValueChangedEventHander(object sender, ValueChangedEventArgs e);
}
