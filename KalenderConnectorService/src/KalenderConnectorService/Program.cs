/*
 * Entry point: it creates the shared license manager, then runs the service inside the console
 * when started interactively, or hands it to the service control manager otherwise.
 */
using License;
using Microsoft.Win32;
using System;
using System.ServiceProcess;

namespace KalenderConnectorService
{
    static class Program
    {
        /// <summary>
        /// Static, so the service can read license data from it; Main creates it before any service
        /// instance.
        /// </summary>
        internal static License.Library.Manager _manager;

        /// <summary>
        /// Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        static void Main()
        {
            License.Library.Manager.RegistryBase = Registry.LocalMachine;
            _manager = new License.Library.Manager("KalenderConnector-License", new[] { "SOFTWARE" });

            if (Environment.UserInteractive)
            {
                KalenderConnectorService sc = new KalenderConnectorService();
                sc.TestStartupAndStop(System.Environment.GetCommandLineArgs());
            }
            else
            {
                ServiceBase[] ServicesToRun = new ServiceBase[] { new KalenderConnectorService() };
                ServiceBase.Run(ServicesToRun);
            }
        }
    }
}
