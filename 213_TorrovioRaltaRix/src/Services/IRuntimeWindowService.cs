/*
 * Declares access to the main window both as a WPF Window and as a Windows Forms IWin32Window.
 */
using System.Windows;
using IWin32Window = System.Windows.Forms.IWin32Window;

namespace Torrovio.RaltaRix.Services
{
    public interface IRuntimeWindowService
	{
		Window GetMainWindow();

		IWin32Window GetMainWin32Window();
	}
}
