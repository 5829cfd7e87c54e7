/*
 * Registers the Windows service with the install tools: it runs as LocalSystem and starts
 * automatically. Once the install is committed, the sc tool is called so that the service manager
 * restarts the service after a failure. Because the recovery step waits for the Committed event,
 * it only runs after the service exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Diagnostics;
using System.ServiceProcess;

namespace AnhangExporter
{
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        private ServiceProcessInstaller serviceProcessInstaller1;
        private ServiceInstaller serviceInstaller1;
        private IContainer components = null;

        public ProjectInstaller()
        {
            InitializeComponent();

            this.serviceInstaller1.Committed += new InstallEventHandler(ServiceInstaller1_Committed);
        }

        private void ServiceInstaller1_Committed(object sender, InstallEventArgs e)
        {
            // Set the service to restore if it fails
            SetRecoveryOptions(this.serviceInstaller1.ServiceName);
        }

        private static void SetRecoveryOptions(string serviceName)
        {
            int exitCode;
            using (var process = new Process())
            {
                var startInfo = process.StartInfo;
                startInfo.FileName = "sc";
                startInfo.WindowStyle = ProcessWindowStyle.Hidden;

                // tell Windows that the service should restart if it fails
                startInfo.Arguments = string.Format("failure \"{0}\" reset= 0 actions= restart/60000", serviceName);

                process.Start();
                process.WaitForExit();

                exitCode = process.ExitCode;
            }

            // A non-zero exit code from sc becomes an exception with no message, so the cause has
            // to be found from sc itself.
            if (exitCode != 0)
                throw new InvalidOperationException();
        }

        private void serviceInstaller1_AfterInstall(object sender, InstallEventArgs e)
        {

        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.serviceProcessInstaller1 = new ServiceProcessInstaller();
            this.serviceInstaller1 = new ServiceInstaller();
            this.serviceProcessInstaller1.Account = ServiceAccount.LocalSystem;
            this.serviceProcessInstaller1.Password = null;
            this.serviceProcessInstaller1.Username = null;
            this.serviceInstaller1.Description = "Importiert in Intervallen Daten von Tobit in das Lancom ESL System";
            this.serviceInstaller1.DisplayName = "KalenderConnector";
            this.serviceInstaller1.ServiceName = "KalenderConnectorService";
            this.serviceInstaller1.StartType = ServiceStartMode.Automatic;
            this.serviceInstaller1.AfterInstall += new InstallEventHandler(this.serviceInstaller1_AfterInstall);
            this.Installers.AddRange(new Installer[] { this.serviceProcessInstaller1, this.serviceInstaller1 });
        }
    }
}
