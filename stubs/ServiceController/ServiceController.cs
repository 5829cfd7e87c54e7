// Stand-in für System.ServiceProcess.ServiceController und den Windows Dienststeuerungs-Manager,
// deren Mono-Fassung NotImplementedException wirft. Ein Dienst ist installiert, wenn
// <ServiceName>.exe im Programmordner liegt; sonst wirft Status wie beim echten Dienst. Er läuft
// unter mono-service, solange dessen Sperrdatei <ServiceName>.exe.lock im Temp-Ordner einen
// lebenden Prozess nennt, der nach OnStart SIGTERM fängt (davor: StartPending).
namespace System.ServiceProcess
{
    using System.Diagnostics;
    using System.IO;
    using System.Linq;

    public enum ServiceControllerStatus
    {
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7,
    }

    public class ServiceController
    {
        private static string ProgrammOrdner => AppDomain.CurrentDomain.BaseDirectory;

        private ServiceControllerStatus? status;

        public string ServiceName { get; set; }

        public ServiceController()
        {
        }

        public ServiceController(string serviceName)
        {
            ServiceName = serviceName;
        }

        private string Sperrdatei => Path.Combine(Path.GetTempPath(), ServiceName + ".exe.lock");

        public ServiceControllerStatus Status => (status ?? (status = Lesen())).Value;

        /// <summary>
        /// mono-service fängt SIGTERM erst, wenn OnStart zurückgekehrt ist; bis dahin startet der Dienst noch.
        /// </summary>
        private ServiceControllerStatus Lesen()
        {
            if (!File.Exists(Path.Combine(ProgrammOrdner, ServiceName + ".exe")))
                throw new InvalidOperationException($"Der Dienst {ServiceName} ist nicht installiert.");
            int? prozess = Prozess();
            if (prozess == null)
                return ServiceControllerStatus.Stopped;
            try
            {
                string signale = File.ReadLines($"/proc/{prozess}/status").First(zeile => zeile.StartsWith("SigCgt:"));
                return (Convert.ToUInt64(signale.Substring(7).Trim(), 16) & (1UL << 14)) != 0 ? ServiceControllerStatus.Running : ServiceControllerStatus.StartPending;
            }
            catch (IOException)
            {
                return ServiceControllerStatus.Stopped;
            }
        }

        public static ServiceController[] GetServices()
        {
            return Directory.GetFiles(ProgrammOrdner, "*.exe").Select(datei => new ServiceController(Path.GetFileNameWithoutExtension(datei))).ToArray();
        }

        public void Refresh()
        {
            status = null;
        }

        /// <summary>
        /// Fragt den Status alle 250 ms neu ab, bis er der gewünschte ist.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus)
        {
            for (Refresh(); Status != desiredStatus; Refresh())
                System.Threading.Thread.Sleep(250);
        }

        /// <summary>
        /// Startet den Dienst mit mono-service im Programmordner.
        /// </summary>
        public void Start()
        {
            if (Prozess() != null)
                throw new InvalidOperationException($"Der Dienst {ServiceName} läuft bereits.");
            // Eine Sperrdatei ohne lebenden Prozess ist übrig geblieben; mono-service startet nicht neben ihr.
            File.Delete(Sperrdatei);
            var startInfo = new ProcessStartInfo("mono-service", $"-d:\"{ProgrammOrdner}\" \"{Path.Combine(ProgrammOrdner, ServiceName + ".exe")}\"")
            {
                UseShellExecute = false,
                WorkingDirectory = ProgrammOrdner,
            };
            using (Process starter = Process.Start(startInfo))
            {
                // mono-service geht selbst in den Hintergrund und schreibt dort die Sperrdatei.
                starter.WaitForExit();
            }
            Refresh();
        }

        /// <summary>
        /// Sendet dem gestarteten Dienstprozess SIGTERM, worauf mono-service OnStop aufruft, und wartet auf sein Ende.
        /// </summary>
        public void Stop()
        {
            int prozess = Prozess() ?? throw new InvalidOperationException($"Der Dienst {ServiceName} läuft nicht.");
            for (int i = 0; i < 100 && Lesen() == ServiceControllerStatus.StartPending; i++)
                System.Threading.Thread.Sleep(100);
            using (Process kill = Process.Start(new ProcessStartInfo("kill", "-TERM " + prozess) { UseShellExecute = false }))
            {
                kill.WaitForExit();
            }
            for (int i = 0; i < 100 && Prozess() != null; i++)
                System.Threading.Thread.Sleep(100);
            Refresh();
        }

        /// <summary>
        /// Die Prozessnummer aus der Sperrdatei, solange der Prozess lebt. /proc wird gefragt, weil
        /// Mono einen einmal gefundenen fremden Prozess auch nach seinem Ende weiter liefert.
        /// </summary>
        private int? Prozess()
        {
            try
            {
                int pid = int.Parse(File.ReadAllText(Sperrdatei).Trim());
                return Directory.Exists("/proc/" + pid) ? pid : (int?)null;
            }
            catch (Exception ex) when (ex is IOException || ex is FormatException)
            {
                return null;
            }
        }
    }
}
