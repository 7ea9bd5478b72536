/*
 * Contract for adjusting Enabled and Visible handling across a design-time control tree.
 */
using System.Windows.Forms;

namespace Torrovio.WinForms.Design.Services
{
	public interface IWinFormControlSpecialPropertiesService
	{
        void EnableEnabledProperty(Control control);
        void SyncFromShadowProperties(Control control);
    }
}
