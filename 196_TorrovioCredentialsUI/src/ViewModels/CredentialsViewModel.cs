/*
 * Backs the credentials window by holding the user name and password, validating them and exposing
 * the outcome as a CredentialsResult. InitializeDialog receives the argument array from the dialog
 * service and creates a default, unsuccessful Result. LoginExecute replaces that Result with a
 * successful one after validation, while CancelExecute leaves it untouched. Both commands close
 * the window by setting CloseWindow, which raises a change notification.
 */
using System.Linq;
using System.Security;
using System.Windows.Input;
using Torrovio.Core.Shared.Extensions;
using Torrovio.Core.Shared.Services;
using Torrovio.Core.Shared.ViewModels;
using Torrovio.RaltaRix;
using Torrovio.Credentials.UI.Models;

namespace Torrovio.Credentials.UI.ViewModels
{
    [Service(typeof(CredentialsViewModel), ServiceType.Transient, SupportedContainers.Wpf)]
    public class CredentialsViewModel : ModelBindableBase, IDialogResultProvider<CredentialsResult>,
        IDialogInitializer
    {
        #region Fields

        private bool mCloseWindow;
        private string mUserName;
        private SecureString mPassword;

        #endregion

        #region Constructors

        /// <summary>
        /// This constructor fills sample values and creates no commands, so LoginCommand and
        /// CancelCommand stay null when it is used.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public CredentialsViewModel()
        {
            UserName = "Test";
            Password = new SecureString();
            "Test123".ToList().ForEach(c => Password.AppendChar(c));
        }

        public CredentialsViewModel(ICommandFactory commandFactory)
        {
            LoginCommand = commandFactory.CreateCommand(LoginExecute, null);
            CancelCommand = commandFactory.CreateCommand(CancelExecute, null);
        }

        #endregion

        #region IDialogResultProvider<CredentialsResult> Members

        public CredentialsResult Result { get; set; }

        /// <summary>
        /// Initial values apply only when arguments is an object array of exactly two elements. A
        /// null or wrongly typed entry leaves that property unchanged.
        /// </summary>
        public void InitializeDialog(object arguments)
        {
            if(arguments is object[] args && args.Length == 2)
            {
                if(args[0] is string userName)
                {
                    UserName = userName;
                }
                if(args[1] is SecureString password)
                {
                    Password = password;
                }
            }
            // Result starts with IsSuccess false, so closing or cancelling the window reports
            // failure.
            Result = new CredentialsResult();
        }

        #endregion

        #region Binding Properties

        public ICommand LoginCommand { get; }
        public ICommand CancelCommand { get; }

        public bool CloseWindow
        {
            get { return mCloseWindow; }
            set
            {
                mCloseWindow = value;
                RaisePropertyChanged(nameof(CloseWindow));
            }
        }

        public string UserName
        {
            get { return mUserName; }
            set
            {
                mUserName = value;
                RaisePropertyChanged(nameof(UserName));
            }
        }
        public SecureString Password
        {
            get { return mPassword; }
            set
            {
                mPassword = value;
                RaisePropertyChanged(nameof(Password));
            }
        }

        #endregion

        #region Public & protected Methods

        protected internal void CancelExecute(object obj)
        {
            CloseWindow = true;
        }

        /// <summary>
        /// When validation fails, the window stays open and Result keeps its earlier value.
        /// </summary>
        protected internal void LoginExecute(object obj)
        {
            if (!Validate())
            {
                return;
            }
            // SecureString is a reference type, so the caller receives the same instance the view
            // model holds.
            Result = new CredentialsResult
            {
                UserName = UserName,
                Password = Password,
                IsSuccess = true
            };
            CloseWindow = true;
        }

        /// <summary>
        /// Errors are raised only for the fields that fail, and both fields are flagged when both
        /// are empty. A whitespace-only name counts as empty, but a password made of spaces passes
        /// because only its length is checked.
        /// </summary>
        public override bool Validate()
        {
            if (string.IsNullOrWhiteSpace(UserName))
            {
                if (Password == null || Password.Length == 0)
                {
                    RaiseError(nameof(UserName), "Field is empty");
                    RaiseError(nameof(Password), "Field is empty");
                    return false;
                }
            }
            // This check is reached with an empty name only when the password has content, so only
            // the name is flagged.
            if (string.IsNullOrWhiteSpace(UserName))
            {
                RaiseError(nameof(UserName), "Field is empty");
                return false;
            }
            if (Password == null || Password.Length == 0)
            {
                RaiseError(nameof(Password), "Field is empty");
                return false;
            }
            return true;
        }
        #endregion
    }
}
