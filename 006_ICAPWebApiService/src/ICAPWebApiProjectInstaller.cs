/*
 * Registers the service with Windows when an install tool runs this installer, as marked by
 * RunInstaller(true). The service runs under the LocalService account with automatic, delayed
 * start.
 */
namespace ICAPWebApiService
{
    using System.ComponentModel;
    using System.Configuration.Install;
    using System.ServiceProcess;
    
    [RunInstaller(true)]
    public class ICAPWebApiProjectInstaller : Installer
    {
        private ServiceProcessInstaller ICAPWebApiProcessInstaller;

        protected ServiceInstaller ICAPWebApiServiceInstaller;

        private IContainer components = null;

        public ICAPWebApiProjectInstaller()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Both AfterInstall handlers are attached in InitializeComponent but do nothing.
        /// </summary>
        private void ICAPWebApiProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
        }

        private void ICAPWebApiProcessInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            #region Designer generated code

            this.ICAPWebApiProcessInstaller = new ServiceProcessInstaller();
            this.ICAPWebApiServiceInstaller = new ServiceInstaller();

            this.ICAPWebApiProcessInstaller.Account = ServiceAccount.LocalService;
            this.ICAPWebApiProcessInstaller.Password = null;
            this.ICAPWebApiProcessInstaller.Username = null;
            this.ICAPWebApiProcessInstaller.AfterInstall += new InstallEventHandler(this.ICAPWebApiProcessInstaller_AfterInstall);

            this.ICAPWebApiServiceInstaller.DelayedAutoStart = true;
            this.ICAPWebApiServiceInstaller.Description = "Caldavel Mail Express ICAP API Service";
            this.ICAPWebApiServiceInstaller.ServiceName = "ICAPService";
            this.ICAPWebApiServiceInstaller.StartType = ServiceStartMode.Automatic;
            this.ICAPWebApiServiceInstaller.AfterInstall += new InstallEventHandler(this.ICAPWebApiProjectInstaller_AfterInstall);

            this.Installers.AddRange(new Installer[] {this.ICAPWebApiProcessInstaller, this.ICAPWebApiServiceInstaller});

            #endregion
        }
    }
}
