/*
 * Adds a script-visible ShowPopup that checks an element is attached and then opens its
 * multi-value popup.
 */
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Siebel {
	public class SiebelMultiValueControl : SiebelControl
	{
		/// <summary>
		/// Opens up the multi-value popup
		/// </summary>
		[MemberAlias("Siebel.ShowPopup")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void ShowPopup()
		{
			VerifyElement();
			SiebelControlElement.ShowPopup();
		}
	}
}
