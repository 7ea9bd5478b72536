/*
 * Lets a component check whether a paste into a designer host is allowed before it is added.
 */
using System.ComponentModel.Design;

namespace RaltaRix.Automation
{
	public interface IValidatePaste
	{
		bool CanPaste(IDesignerHost designerHost);
		bool CheckBeforeAddToContainer();
	}
}
