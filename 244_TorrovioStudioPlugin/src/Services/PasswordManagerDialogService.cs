/*
 * Opens the assisted sign-on credential dialog and reports whether it signalled a change of state.
 */
using Torrovio.RaltaRix;
using Torrovio.Studio.Exports;

namespace Torrovio.Studio.Plugin.Services
{
  [Service(typeof(IPasswordManagerDialogService), ServiceType.Transient, SupportedContainers.Studio)]
  public class PasswordManagerDialogService : IPasswordManagerDialogService
  {
    private readonly global::RaltaRix.ApplicationFramework.AssistedSignOn.IAssistedSignOnService mAssistedSignOnService;

    public PasswordManagerDialogService(global::RaltaRix.ApplicationFramework.AssistedSignOn.IAssistedSignOnService assistedSignOnService)
    {
      mAssistedSignOnService = assistedSignOnService;
    }

    public bool ShowPasswordManagerDialog()
    {
      mAssistedSignOnService.ShowCredentialDialog( out  var stateChange);
      // The dialog's out flag is the whole result; nothing else from the call is passed back.
      return stateChange;
    }
  }
}
