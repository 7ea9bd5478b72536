/*
 * Opens the credentials window as a modal dialog through the injected dialog service and returns
 * what the user entered. The short overload forwards to the full one with no initial values. The
 * full one passes the initial name and password as a two-element argument array and unpacks the
 * CredentialsResult that the dialog produces.
 */
using Torrovio.Credentials.UI.UI.Windows;
using Torrovio.Core.Shared.Services;
using Torrovio.RaltaRix;
using Torrovio.RaltaRix.Services;
using System.Security;

namespace Torrovio.Credentials.UI.Services
{
    [Service(typeof(ICredentialDialogService), ServiceType.Transient, SupportedContainers.Wpf | SupportedContainers.Default)]
    public class CredentialDialogService: ICredentialDialogService
    {
        #region Fields
        private readonly IDialogService mDialogService;
        #endregion
        #region Constructors
        public CredentialDialogService(IDialogService dialogService) 
        {
            mDialogService = dialogService;
        }
        #endregion
        #region Public & Protected Methods
        public bool ShowCredentialDialog(out string userName, out SecureString password)
        {
            return ShowCredentialDialog(null, null, out userName, out password);
        }
        public bool ShowCredentialDialog(string initialUserName, SecureString initialPassword, out string userName, out SecureString password)
        {
            // The out values stay null unless the dialog reports success, so a cancelled dialog
            // yields a null name and a null password.
            password = null;
            userName = null;

            // Order matters here, because CredentialsViewModel.InitializeDialog reads index 0 as
            // the user name and index 1 as the password.
            var _arguments = new object[] { initialUserName, initialPassword };
            var _dialogProperties = new System.Collections.Generic.Dictionary<string, object>{
                { "ShowInTaskbar", true }
            };

            var _result = mDialogService.ShowDialog<CredentialsWindow, Models.CredentialsResult>(_arguments, _dialogProperties);
            if(_result.IsSuccess)
            {
                userName = _result.UserName;
                password = _result.Password;
            }
            // The same flag that chose whether to fill the outputs is returned, so true always
            // comes with the dialog's values.
            return _result.IsSuccess;
        }
        #endregion
    }
}
