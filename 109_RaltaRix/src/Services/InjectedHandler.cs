/*
 * Internal kinds of injected handler: None, Primary or Regular, with None as the default value 0.
 */
namespace RaltaRix.Services
{
	internal enum InjectedHandler
	{
		None,
		Primary,
		Regular
	}
}
