/*
 * Adds cancelable events, raised before focusing, losing focus, showing a popup or selecting a
 * list-box value, to the control contract.
 */
using System.ComponentModel;
namespace RaltaRix.Adapters.Siebel
{
	public interface ISiebelControlElement : ISiebelControl
	{
		event CancelEventHandler ControlFocusing;
		event CancelEventHandler ControlLosingFocus;
		event CancelEventHandler ControlPopupDisplaying;
		event CancelEventHandler ControlListBoxSelect; // For multi-valued option controls.
	}
}
