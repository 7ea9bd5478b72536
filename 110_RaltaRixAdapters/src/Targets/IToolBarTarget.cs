/*
 * Exposes a toolbar as a logical container with an untyped button list. It can click a button or
 * open a button's drop-down menu, chosen by the button's text.
 */
namespace RaltaRix.Adapters.Targets
{
	using System.Collections;


	/// <summary>
	/// Interface that provides programmatic access to a ToolBar framework object.
	/// </summary>
	[NormalizedEventsNameAttribute("Tool Bar")]
	public interface IToolBarTarget: IControlTarget, ILogicalContainer
	{
		#region Properties
		IList Buttons{ get; }
		#endregion

		#region Methods
		void PerformClick(string buttonText);
        void ShowDropDownMenu(string buttonText);
		#endregion
	}
}
