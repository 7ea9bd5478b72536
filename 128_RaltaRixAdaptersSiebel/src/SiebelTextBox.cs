/*
 * Siebel text box that adds nothing to SiebelControl.
 */
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Siebel
{
	public class SiebelTextBox : SiebelControl
	{
		public SiebelTextBox()
		{
		}
	}
}
