/*
 * Returns the debugger tools view from the DI provider as a ContentControl. The as cast gives null
 * when the resolved view is not a ContentControl.
 */
using Torrovio.Design.Services;
using Torrovio.RaltaRix;
using Torrovio.Shared;
using Torrovio.Studio.Exports;
using System.Windows.Controls;

namespace Torrovio.Studio.Debugging.Services
{
    [ServiceAttribute(typeof(IDebuggerToolsViewService), ServiceType.Silent, SupportedContainers.All)]
    public class DebuggerToolsViewService : IDebuggerToolsViewService
    {
        private readonly IDIProvider mIDIProvider;

        public DebuggerToolsViewService(IDIProvider provider)
        {
            mIDIProvider = provider;
        }

        public ContentControl GetDebuggerToolsView()
        {
            return mIDIProvider.TryGetInstance<IDebuggerToolsView>() as ContentControl;
        }
    }
}
