/*
 * Prepares the shared license manager and error handler, then runs the KalenderConnector window on
 * an STA thread with visual styles.
 */
using KalenderConnectorLibrary;
using License.UI.Error;
using Microsoft.Win32;
using System;
using System.Windows.Forms;

namespace KalenderConnector
{
    static class Program
    {
        /// <summary>
        /// Internal static, so the window reads them and tests can replace them before building a
        /// window without running Main.
        /// </summary>
        internal static License.Library.Manager _manager;

        internal static ErrorHandler ErrorHandler = new ErrorHandler();

        /// <summary>
        /// Der Haupteinstiegspunkt für die Anwendung.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Wie im Dienst: die Lizenz wird unter HKEY_LOCAL_MACHINE gesucht.
            License.Library.Manager.RegistryBase = Registry.LocalMachine;
            _manager = new License.Library.Manager(KalenderConnectorDefinitions.SOFTWARE_NAME, new[] { "SOFTWARE" });

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new KalenderConnector());
        }
    }
}
