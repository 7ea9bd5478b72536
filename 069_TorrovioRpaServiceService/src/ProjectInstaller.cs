/*
 * Registers the service with Windows at install time. A process installer runs it under the
 * LocalSystem account, and a service installer gives it its name, display name and description and
 * sets it to start automatically. The install tooling finds this class through the RunInstaller
 * attribute.
 */
using System.ComponentModel;
using System.Configuration.Install;
using System.ServiceProcess;

namespace Torrovio.RpaService.Service
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        public ProjectInstaller()
        {
            InitializeComponent();
        }

        #region Component Designer generated code

        #region private IContainer components;

        private IContainer components;
        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region private ServiceProcessInstaller serviceProcessInstaller;

        private ServiceProcessInstaller serviceProcessInstaller;
        #endregion


        #region private ServiceInstaller serviceInstaller;

        private ServiceInstaller serviceInstaller;
        #endregion

        /// <summary>
        /// The ServiceName set here matches the one RpaService sets at run time. RpaService refuses
        /// to start unless it runs as the system account, which is the account chosen here.
        /// </summary>
        private void InitializeComponent()
        {
            this.serviceProcessInstaller = new ServiceProcessInstaller();
            this.serviceInstaller = new ServiceInstaller();
            //
            // serviceProcessInstaller
            //
            this.serviceProcessInstaller.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller.Password = null;
            this.serviceProcessInstaller.Username = null;
            //
            // serviceInstaller
            //
            this.serviceInstaller.Description = "RPA Service for scheduling and creation of Windows sessions.";
            this.serviceInstaller.DisplayName = "Torrovio RPA Service";
            this.serviceInstaller.ServiceName = "TorrovioRPAService";
            this.serviceInstaller.StartType = ServiceStartMode.Automatic;
            //
            // ProjectInstaller
            //
            this.Installers.AddRange(new Installer[] {
            this.serviceProcessInstaller,
            this.serviceInstaller});
        }

        #endregion
    }
}
