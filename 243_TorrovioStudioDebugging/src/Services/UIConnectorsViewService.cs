/*
 * Shell-wide singleton that opens the native control explorer by forwarding the request to the
 * express translator tools controller.
 */
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Design;
using Torrovio.Studio.Shared;
using Torrovio.Shared;

namespace Torrovio.Studio.Debugging.Services
{
    [Service(typeof(IUIConnectorsViewService), ServiceType.Singleton, SupportedContainers.Shell)]
    public class UIConnectorsViewService : IUIConnectorsViewService
    {

        private readonly IDIProvider mDiProvider;

        public UIConnectorsViewService(IDIProvider diProvider)
        {
            mDiProvider = diProvider;
        }

        public void ShowNativeControlExplorer()
        {
            // Resolved on every call rather than at construction, so the provider's current
            // instance is used.
            IExpressTranslatorToolsController expressTranslatorToolsController = mDiProvider.GetInstance<IExpressTranslatorToolsController>();
            expressTranslatorToolsController.ShowNativeControlExplorer();
        }

    }

}
