/*
 * Siebel pick list whose only added action opens the pick list popup after checking an element is
 * attached.
 */
using RaltaRix.Design;
using RaltaRix.TypeManagement;

namespace RaltaRix.Adapters.Siebel
{
	public class SiebelPickList : SiebelControl
	{
		public SiebelPickList()
		{
		}
		#region Methods

		/// <summary>
		/// Pops up the pick list
		/// </summary>
		[MemberAlias("Siebel.ShowPopup")]
		[MemberVisibility(MemberVisibilityLevel.Public)]
		public void ShowPopup()
		{
			VerifyElement();
			SiebelControlElement.ShowPopup();
		}

		#endregion
		
	}
}
