/*
 * Tests the background service. It reads the stored settings, matches each display to a calendar
 * archive and posts a task to the e-paper server on the configured port. One test runs the built
 * service under mono-service and stops it with SIGTERM. Another drives OnStart, RunUpdate and
 * OnStop by reflection on an instance created without its constructor, checking that unchanged
 * calendars are skipped and that failed sends are repeated. The last test maps log:level to
 * Serilog levels.
 */
using KalenderConnectorLibrary;
using Microsoft.Extensions.Configuration;
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Serilog;
using Xunit;
using static KalenderConnector.Tests.Umgebung;

namespace KalenderConnector.Tests
{
    public class DienstTests
    {
        /// <summary>
        /// Zwei Schilder auf einem Kalender, eines auf einem zweiten, eines ohne Kalender.
        /// </summary>
        private static (string tobit, string aufträge, Konfiguration konfiguration) Einstellungen(int port)
        {
            string tobit = NeuerOrdner();
            // raum1.xml has a running and a following appointment; the & in the purpose checks
            // escaping in the posted task.
            Archiv(tobit, "raum1.xml", NeuerTermin("1", -1, 5, "Planung & Budget", "Max Mustermann"), NeuerTermin("2", 2, 3, "Abschluss", "Erika Musterfrau"));
            // raum2.xml holds only a finished appointment.
            Archiv(tobit, "raum2.xml", NeuerTermin("3", -20, -10, "Vorbei"));
            // A2 sets its own Template while the others use the default, and C1 has no Tobit
            // value.
            Konfiguration konfiguration = NeueKonfiguration(tobit, port,
                new Display { LabelId = "A1", RaumName = "Raum 1", Tobit = "raum1.xml" },
                new Display { LabelId = "A2", RaumName = "Raum 1b", Tobit = "raum1.xml", Template = "eigen.xsl" },
                new Display { LabelId = "B1", RaumName = "Raum 2", Tobit = "raum2.xml" },
                new Display { LabelId = "C1", RaumName = "Ohne Kalender" });
            // The service reads these settings from the registry, outside the test's active
            // configuration.
            RegistryManager.SaveKonfiguration(konfiguration);
            // A separate folder receives the tasks the server writes, apart from the calendar
            // folder.
            return (tobit, NeuerOrdner(), konfiguration);
        }

        [Fact]
        public void Der_Dienst_unter_mono_service_aktualisiert_die_Schilder_und_stoppt()
        {
            int port = FreierPort();
            var (tobit, aufträge, konfiguration) = Einstellungen(port);
            // mono-service writes its process id to this lock file (-l) and removes the file on
            // exit, which the test uses to find the process and then to wait for it.
            string sperre = Path.Combine(NeuerOrdner(), "dienst.lock");
            // Deleted first so only this run's lines are checked.
            string log = Path.Combine(ProgrammOrdner, "logs", "KalenderConnectorServiceLog.txt");
            File.Delete(log);
            using (var server = EPaperServer(port, aufträge))
            {
                try
                {
                    // WaitForExit only waits for the launcher. The service keeps running and is
                    // reached later through the lock file.
                    Process.Start(new ProcessStartInfo("mono-service", $"-l:\"{sperre}\" -d:\"{ProgrammOrdner}\" KalenderConnectorService.exe") { UseShellExecute = false, WorkingDirectory = ProgrammOrdner }).WaitForExit();
                    // B1.xml is awaited before any task file is read.
                    Warte(() => File.Exists(Path.Combine(aufträge, "B1.xml")));

                    string a1 = File.ReadAllText(Path.Combine(aufträge, "A1.xml"));
                    // A1 has no template of its own and gets the configured default.
                    Assert.Contains("template='lcsconference_landscape.xsl'", a1);
                    Assert.Contains("<field key='purpose1' value='Planung &amp; Budget'/>", a1);
                    Assert.Contains("<field key='chair2' value='Erika Musterfrau'/>", a1);
                    Assert.Contains("template='eigen.xsl'", File.ReadAllText(Path.Combine(aufträge, "A2.xml")));
                    // raum2.xml has only a past appointment, so B1 shows the "no more appointments
                    // today" text.
                    Assert.Contains("<field key='time1' value='Heute kein Termin mehr!'/>", File.ReadAllText(Path.Combine(aufträge, "B1.xml")));
                    // A display without a calendar is never posted.
                    Assert.False(File.Exists(Path.Combine(aufträge, "C1.xml")));

                    // mono-service fängt SIGTERM erst nach OnStart.
                    string pid = File.ReadAllText(sperre).Trim();
                    // Reads the caught-signal mask from /proc as hex and waits until bit 14, which
                    // stands for signal 15 (SIGTERM), is set; a TERM sent earlier would end the
                    // process without the stop path.
                    Warte(() => (Convert.ToUInt64(File.ReadLines($"/proc/{pid}/status").First(z => z.StartsWith("SigCgt:")).Substring(7).Trim(), 16) & (1UL << 14)) != 0);
                    Process.Start("kill", "-TERM " + pid).WaitForExit();
                    // The lock file disappears once the service has shut down.
                    Warte(() => !File.Exists(sperre));
                    string text = File.ReadAllText(log);
                    Assert.Contains("Das Log Ausgabelevel ist: Information", text);
                    Assert.Contains("Prüfung beendet!", text);
                    // The stop message must be the final log line.
                    Assert.EndsWith("Der Dienst wurde beendet", text.Trim());
                }
                finally
                {
                    server.Kill();
                }
            }
        }

        [Fact]
        public void Ein_unveränderter_Kalender_wird_übersprungen_ein_geänderter_nicht()
        {
            int port = FreierPort();
            var (tobit, aufträge, konfiguration) = Einstellungen(port);
            // The service's static license manager is assigned here, since nothing else in the
            // test process creates one.
            KalenderConnectorService.Program._manager = new License.Library.Manager(KalenderConnectorDefinitions.SOFTWARE_NAME, new[] { "SOFTWARE" });
            // Ohne Konstruktor, der das Log neben das Einstiegsprogramm legt, das es in der Testdomäne nicht gibt.
            var dienst = (KalenderConnectorService.KalenderConnectorService)FormatterServices.GetUninitializedObject(typeof(KalenderConnectorService.KalenderConnectorService));
            // Holds a current/next appointment pair per calendar and decides whether a calendar
            // counts as unchanged and is skipped.
            dienst.LetzteTermine = new Dictionary<string, KeyValuePair<Termin, Termin>>();
            var senke = new Senke();
            // Log is a non-public instance property; it gets a Debug logger writing into Senke so
            // messages can be counted.
            typeof(KalenderConnectorService.KalenderConnectorService).GetProperty("Log", BindingFlags.Instance | BindingFlags.NonPublic)
                .SetValue(dienst, new LoggerConfiguration().MinimumLevel.Debug().WriteTo.Sink(senke).CreateLogger());
            using (var server = EPaperServer(port, aufträge))
            {
                try
                {
                    // The first update sends one task per display with a calendar: A1, A2 and B1.
                    Rufe(dienst, "OnStart", new object[] { new string[0] });
                    Assert.Equal(3, Directory.GetFiles(aufträge).Length);

                    foreach (string datei in Directory.GetFiles(aufträge))
                        File.Delete(datei);
                    // Nothing changed since OnStart, so nothing is sent and each of the two
                    // calendars logs the skip message.
                    Rufe(dienst, "RunUpdate");
                    Assert.Empty(Directory.GetFiles(aufträge));
                    Assert.Equal(2, senke.Meldungen.Count(m => m == "Die Termine haben sich nicht geändert. Dieser Kalender wird übersprungen"));

                    // Only raum2.xml changes, so only B1 is sent while raum1.xml is still skipped.
                    Archiv(tobit, "raum2.xml", NeuerTermin("4", 10, 20, "Neu"));
                    Rufe(dienst, "RunUpdate");
                    Assert.Equal(new[] { "B1.xml" }, Directory.GetFiles(aufträge).Select(Path.GetFileName));

                    // A LastExecutionDate of yesterday makes the next run resend all three
                    // displays although no calendar changed.
                    dienst.LastExecutionDate = DateTime.Now.Date.AddDays(-1);
                    Rufe(dienst, "RunUpdate");
                    Assert.Equal(3, Directory.GetFiles(aufträge).Length);

                    // Ist der ePaper Server nicht zu erreichen, sendet der nächste Lauf die Schilder des Kalenders wieder.
                    WirelessDisplayServer erreichbar = dienst.WDS;
                    // A server on an unused port cannot be reached, so sending B1's changed
                    // calendar fails.
                    dienst.WDS = new WirelessDisplayServer("127.0.0.1", FreierPort());
                    Archiv(tobit, "raum2.xml", NeuerTermin("5", 30, 40, "Verlegt"));
                    Rufe(dienst, "RunUpdate");
                    dienst.WDS = erreichbar;
                    foreach (string datei in Directory.GetFiles(aufträge))
                        File.Delete(datei);
                    Rufe(dienst, "RunUpdate");
                    // raum1.xml is still unchanged, so B1 alone is sent.
                    Assert.Equal(new[] { "B1.xml" }, Directory.GetFiles(aufträge).Select(Path.GetFileName));
                }
                finally
                {
                    // OnStop runs even after a failed assertion; the check after the block expects
                    // the timer disabled.
                    Rufe(dienst, "OnStop");
                    server.Kill();
                }
            }
            Assert.False(dienst.Timer.Enabled);
        }

        [Fact]
        public void Das_Log_Level_kommt_aus_appsettings()
        {
            // _logLevel is a private static property that is computed from the static
            // configuration on every read.
            PropertyInfo logLevel = typeof(KalenderConnectorService.KalenderConnectorService).GetProperty("_logLevel", BindingFlags.Static | BindingFlags.NonPublic);
            // Saved and restored in finally so other tests keep the real configuration.
            IConfigurationRoot vorher = KalenderConnectorService.KalenderConnectorService.configuration;
            // An empty level gives Information, a known name maps to its level and an unknown name
            // falls back to Verbose.
            var erwartet = new Dictionary<string, LogEventLevel> { { "", LogEventLevel.Information }, { "Debug", LogEventLevel.Debug }, { "Quatsch", LogEventLevel.Verbose } };
            try
            {
                foreach (var fall in erwartet)
                {
                    KalenderConnectorService.KalenderConnectorService.configuration = new ConfigurationBuilder()
                        .AddInMemoryCollection(new Dictionary<string, string> { { "log:level", fall.Key } }).Build();
                    Assert.Equal(fall.Value, logLevel.GetValue(null));
                }
            }
            finally
            {
                KalenderConnectorService.KalenderConnectorService.configuration = vorher;
            }
        }
    }
}
